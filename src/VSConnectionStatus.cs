/*
 * Connection states run 0 to 2; a default-initialized value reads Unknown.
 */
namespace ObbeNor
{
    enum VSConnectionStatus
    {
        Unknown,
        Connected,
        Disconnected,
    }
}
