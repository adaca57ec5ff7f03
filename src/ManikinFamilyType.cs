/*
 * Lists manikin families, each with a Description attribute holding its display label; values run
 * 0 to 5 in declaration order, so inserting a member shifts every later number.
 */
namespace ObbeNor
{
    public enum ManikinFamilyType
    {
        [System.ComponentModel.Description("SimMan 3G/Essential/Bleeding")]
        SimMan3GFamily = 0,

        [System.ComponentModel.Description("SimNewB Classic/ALS/SimJunior")]
        VitalSim,

        [System.ComponentModel.Description("SimPad over USB")]
        SimPadUSB,

        [System.ComponentModel.Description("SimPad")]
        SimPad, // SIMPAD_PLUS, SIMPAD_PLUS2

        [System.ComponentModel.Description("Simulator Link Box")]
        LinkBox,     // LINKBOX_PLUS, LINKBOX_PLUS2

        [System.ComponentModel.Description("Simulator CPU")]
        CPUModule, // CAN_CPU_MODULE, CAN_CPU_MODULE2
    }
}
