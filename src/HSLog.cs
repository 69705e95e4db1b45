namespace Zalvalor
{
    /// <summary>
    /// One high-speed-logging record; nothing reads a member of it yet.
    /// </summary>
    class HSLog
    {
    }
}
