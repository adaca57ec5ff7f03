/*
 * Classifies SimPadPlatformType values into two groups with switch statements; any value not
 * listed, including ones added later, falls to default and gives false.
 */
namespace ObbeNor
{
    internal static class SimPadPlatformTypeExtensions
    {
        public static bool IsPlusPlatform(this SimPadPlatformType platform)
        {
            switch (platform)
            {
                case SimPadPlatformType.PT_SIMPAD_PLUS:
                case SimPadPlatformType.PT_LINKBOX_PLUS:
                case SimPadPlatformType.PT_CAN_CPU_MODULE:
                case SimPadPlatformType.PT_SIMPAD_PLUS2:
                case SimPadPlatformType.PT_LINKBOX_PLUS2:
                case SimPadPlatformType.PT_CAN_CPU_MODULE2:
                case SimPadPlatformType.PT_IMX8_MODULE:
                case SimPadPlatformType.PT_IMX8_MODULE_WITH_SSH:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Every type accepted here is also accepted by IsPlusPlatform, so Plus2 implies Plus; the
        /// IMX8 modules are Plus but not Plus2.
        /// </summary>
        public static bool IsPlus2Platform(this SimPadPlatformType platform)
        {
            switch (platform)
            {
                case SimPadPlatformType.PT_SIMPAD_PLUS2:
                case SimPadPlatformType.PT_LINKBOX_PLUS2:
                case SimPadPlatformType.PT_CAN_CPU_MODULE2:
                    return true;
                default:
                    return false;
            }
        }
    }
}
