namespace ObbeNor
{
    /// <summary>
    /// These numbers follow their own scheme and differ from BUWiFiStatusEnum, so a value from one
    /// cannot be cast to the other.
    /// </summary>
    enum NetworkStateEnum
    {
        /// <summary>
        /// 1 is skipped, so a 1 casts to an unnamed value.
        /// </summary>
        NETWORK_STATE_UNAVAILABLE = 0,         // unknown or unavailable
        NETWORK_STATE_DEACTIVATING = 2,         // deactivating or deactivated
        NETWORK_STATE_ACTIVATING = 3,         // activating
        NETWORK_STATE_FAILED = 4,         // failed
        NETWORK_STATE_DISCONNECTED = 5,         // disconnected or inactive
        NETWORK_STATE_PREPARE = 6,         // preparing to connect
        NETWORK_STATE_CONFIG = 7,         // configuring
        NETWORK_STATE_AUTHENTICATING = 8,         // authenticating
        NETWORK_STATE_NEED_AUTH = 9,         // authenticating - need credentials
        NETWORK_STATE_COMPLETED = 10,         // completed
        NETWORK_STATE_IP_CONFIG = 11,         // getting IP configuration
        NETWORK_STATE_ACTIVATED = 12,         // connected 
    }
}
