namespace Zalvalor
{
    /// <summary>
    /// The group a logger's serial number belongs to; nothing reads a member of it yet.
    /// </summary>
    class SerialGroup
    {
    }
}
