namespace ObbeNor
{
    /// <summary>
    /// Order sets the numbers from 0 to 11, so new platforms must be added at the end.
    /// </summary>
    public enum SimPadPlatformType
    {
        PT_UNKNOWN = 0,
        PT_SIMPAD,
        PT_SIMPAD_PLUS,
        PT_LINKBOX,
        PT_LINKBOX_PLUS,
        PT_CAN_CPU_MODULE,
        PT_VIRTUAL,
        PT_SIMPAD_PLUS2,
        PT_LINKBOX_PLUS2,
        PT_CAN_CPU_MODULE2,
        PT_IMX8_MODULE,
        PT_IMX8_MODULE_WITH_SSH,
    }
}
