/*
 * Turns a NetworkStateEnum value into a translated, human-readable sentence about the interface
 * state, for display or logging.
 */
namespace ObbeNor
{
	static class NetworkState
	{
		/// <summary>
		/// Tests the value against each known state in turn and returns the first match passed
		/// through Localization.Translate; CONFIG and AUTHENTICATING share the same text.
		/// </summary>
		public static string GetDescription(NetworkStateEnum e)
		{
			if (e == NetworkStateEnum.NETWORK_STATE_UNAVAILABLE) return Localization.Translate("Interface is not UP or service is crashed.");
			if (e == NetworkStateEnum.NETWORK_STATE_DEACTIVATING) return Localization.Translate("Interface is going down.");
			if (e == NetworkStateEnum.NETWORK_STATE_ACTIVATING) return Localization.Translate("Interface is going up.");
			if (e == NetworkStateEnum.NETWORK_STATE_FAILED) return Localization.Translate("Interface failed for unknown reason.");
			if (e == NetworkStateEnum.NETWORK_STATE_DISCONNECTED) return Localization.Translate("Interface is UP but not connected.");
			if (e == NetworkStateEnum.NETWORK_STATE_PREPARE) return Localization.Translate("Interface preparing for use (WPA).");
			if (e == NetworkStateEnum.NETWORK_STATE_CONFIG) return Localization.Translate("Interface is being configured.");
			if (e == NetworkStateEnum.NETWORK_STATE_AUTHENTICATING) return Localization.Translate("Interface is being configured.");
			if (e == NetworkStateEnum.NETWORK_STATE_NEED_AUTH) return Localization.Translate("Access Point requires password or wrong password used.");
			if (e == NetworkStateEnum.NETWORK_STATE_COMPLETED) return Localization.Translate("Interface has completed the connection, need to get IP.");
			if (e == NetworkStateEnum.NETWORK_STATE_IP_CONFIG) return Localization.Translate("Configuration of IP started, set before actual during dhcp request etc.");
			if (e == NetworkStateEnum.NETWORK_STATE_ACTIVATED) return Localization.Translate("Interface is up and running and ready for use.");
			// Any other value, including an integer cast to the enum outside its named members,
			// comes back as its enum name or number, untranslated.
			return e.ToString();
		}
	}
}
