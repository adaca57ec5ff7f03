/*
 * Version kinds run 0 to 2; the default value is VERSION_LEGACY.
 */
namespace ObbeNor
{
    public enum SimPadVersionType
    {
        VERSION_LEGACY = 0,
        VERSION_NEW_WIFI,
        VERSION_AGE_GENDER,
    }
}
