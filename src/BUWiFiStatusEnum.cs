using System.Linq;

namespace ObbeNor
{
    /// <summary>
    /// Values match NetworkManager device states, so a number read from a base unit can be cast
    /// straight to this enum; renumbering breaks that mapping.
    /// </summary>
    enum BUWiFiStatusEnum
    {
        /// <summary>
        /// Values step by 10, so an unlisted number between two members casts without error but
        /// matches no name.
        /// </summary>
        NM_DEVICE_STATE_UNKNOWN = 0, /* unknown device state.. */
        NM_DEVICE_STATE_UNMANAGED = 10, /* The device is recognized, but not managed by NetworkManager. */
        NM_DEVICE_STATE_UNAVAILABLE = 20, /* The device cannot be used (carrier off, rfkill, etc). */
        NM_DEVICE_STATE_DISCONNECTED = 30, /* The device is not connected. */
        NM_DEVICE_STATE_PREPARE = 40, /* The device is preparing to connect. */
        NM_DEVICE_STATE_CONFIG = 50, /* The device is being configured. */
        NM_DEVICE_STATE_NEED_AUTH = 60, /* 802.1X authentication is required. */
        NM_DEVICE_STATE_IP_CONFIG = 70, /* The device is requesting IP addresses. */
        NM_DEVICE_STATE_IP_CHECK = 80, /* Checking availability of the obtained IP addresses. */
        NM_DEVICE_STATE_SECONDARIES = 90, /* Running 802.1x secondary-stage authentication. */
        NM_DEVICE_STATE_ACTIVATED = 100, /* The device has an IP connection. */
        NM_DEVICE_STATE_DEACTIVATING = 110, /* Disconnecting from an unconfigurable carrier. */
        NM_DEVICE_STATE_FAILED = 120, /* Failed. */
    }
}
