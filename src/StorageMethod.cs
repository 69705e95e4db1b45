namespace Zalvalor
{
    /// <summary>
    /// How a logger is stored, kept to track a possible equipment mix; nothing reads a value yet.
    /// </summary>
    enum StorageMethod
    {
    }
}
