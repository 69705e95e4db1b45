namespace Zalvalor
{
    /// <summary>
    /// The logger models; the model label is built from these.
    /// </summary>
    enum DeviceType
    {
        T8K,
        T8K_EXT,
        T16K,
        T16K_EXT,
        T_LCD,
        T_LCD_EXT,
        TH30K,
        TH20K,
        T8K_DRYICE,
        T8K_BT,
        T8K_PT100,
        H_LCD
    }
}
