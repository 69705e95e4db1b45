namespace Zalvalor
{
    /// <summary>
    /// The temperature unit. Byte 50 of the settings packet and the config key temp_mu carry the
    /// raw value, so CELSIUS must stay 0 and FAHRENHEIT 1.
    /// </summary>
    enum TempMU
    {
        CELSIUS,
        FAHRENHEIT
    }
}
