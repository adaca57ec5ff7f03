namespace ObbeNor
{
    /// <summary>
    /// Enabled is 0, so a zero or default value reads as flight mode on rather than unknown.
    /// </summary>
    enum FlightModeFlag
    {
        FLIGHT_MODE_ENABLED = 0, // Flight mode is enabled.
        FLIGHT_MODE_DISABLED = 2, // Flight mode is disabled.
        /// <summary>
        /// Unlike the other two members, this one is a single bit, though the enum carries no Flags
        /// attribute.
        /// </summary>
        FLIGHT_MODE_TRANSITION = 0x0000004,// Flight mode is transitioning between the states	
    }
}
