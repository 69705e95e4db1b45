namespace Zalvalor
{
    /// <summary>
    /// The side of the set point that an alarm watches.
    /// </summary>
    enum AboveOrBelow
    {
        ABOVE,
        BELOW
    }
}
