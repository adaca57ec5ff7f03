/*
 * Maps manikin model codes to display labels through Description attributes. Values are set
 * explicitly at the start of each block (2, 20, 30, 40, 50, 60, 100, 110, 150, 160, 255), and each
 * member without an initializer is one more than the member before it, so inserting a member
 * shifts the later ones up to the next explicit value.
 */
namespace ObbeNor
{
    public enum SimPadManikinType
    {
        /// <summary>
        /// Starting at 2 leaves 0 and 1 unnamed, so default(SimPadManikinType) matches no member;
        /// this block runs up to SIM_SMALL_CHILD at 11.
        /// </summary>
        [System.ComponentModel.Description("MegaCode Kelly Basic")]
        MCK_BASIC = 2,
        [System.ComponentModel.Description("Sounds Trainer")]
        SOUNDS_TRAINER,
        [System.ComponentModel.Description("MegaCode Kelly Adv.")]
        MCK_ADULT_MALE,
        [System.ComponentModel.Description("Nursing Anne")]
        MCK_ADULT_FEMALE,
        [System.ComponentModel.Description("MegaCode Kid")]
        MCK_CHILD,
        [System.ComponentModel.Description("BP Trainer")]
        BP_TRAINER,
        [System.ComponentModel.Description("Nursing Baby")]
        MCK_INFANT,
        [System.ComponentModel.Description("ECG Trainer")]
        ECG_TRAINER,
        [System.ComponentModel.Description("SimBaby AIM")]
        SIM_B_AIM,
        [System.ComponentModel.Description("Small Child")]
        SIM_SMALL_CHILD,
        /// <summary>
        /// The numbering restarts here: RA_SIM is 20, then SIM_JUNIOR 21, SIM_MOM 22 and
        /// ADV_SKILLTRAINER 23.
        /// </summary>
        [System.ComponentModel.Description("Resusci Anne Simulator")]
        RA_SIM = 20,
        [System.ComponentModel.Description("SimJunior")]
        SIM_JUNIOR,
        [System.ComponentModel.Description("SimMom")]
        SIM_MOM,
        [System.ComponentModel.Description("Resusci Anne Advanced Skilltrainer")]
        ADV_SKILLTRAINER,
        [System.ComponentModel.Description("SimNewB Classic")]
        SIM_NEW_B = 30,
        /// <summary>
        /// This label is the same as the one on SIM_NEW_B (30), so this member, 31, cannot be told
        /// apart from it by its label alone.
        /// </summary>
        [System.ComponentModel.Description("SimNewB Classic")]
        SIM_NEW_B_ADV,
        [System.ComponentModel.Description("SimMan ALS")]
        SIMMAN_ALS,
        [System.ComponentModel.Description("SimNewB Basic")]
        SIM_NEW_B_BASIC,
        [System.ComponentModel.Description("SimNewB BLS")]
        SIM_NEW_BLS,
        [System.ComponentModel.Description("Resusci Anne Plus")]
        RESUSCI_ANNE_PLUS = 40,
        [System.ComponentModel.Description("Resusci Baby")]
        RESUSCI_BABY,
        [System.ComponentModel.Description("Resusci Anne Plus CPR-D")]
        RESUSCI_ANNE_PLUS_CPR_D,
        [System.ComponentModel.Description("Resusci Junior")]
        RESUSCI_JUNIOR,
        [System.ComponentModel.Description("Premature Anne")]
        PREMATURE_ANNE = 50,
        [System.ComponentModel.Description("Igor 4.7L")]
        SIM_IGOR_4_7L = 60,
        [System.ComponentModel.Description("Igor 3.4L")]
        SIM_IGOR_3_4L,
        /// <summary>
        /// SIMBABY2 is 100, and SIMNEWB2 follows as 101.
        /// </summary>
        [System.ComponentModel.Description("SimBaby")]
        SIMBABY2 = 100,
        [System.ComponentModel.Description("SimNewB")]
        SIMNEWB2,
        [System.ComponentModel.Description("SimJunior2")]
        SIM_JUNIOR2 = 110,
        [System.ComponentModel.Description("Nursing Anne Simulator")]
        P77 = 150,
        [System.ComponentModel.Description("MamaAnne")]
        MAMA_ANNE = 160,
        /// <summary>
        /// 0xFF is 255, the highest value declared in this enum.
        /// </summary>
        [System.ComponentModel.Description("Unknown Manikin")]
        NOT_DEFINED = 0xFF,

    }
}
