/*
 * Turns a BUWiFiStatusEnum value into a translated sentence for display, with one fixed English
 * text per device state passed through Localization.Translate.
 */
namespace ObbeNor { 
internal static class BUWifiStatus
{
		public static string GetDescription(BUWiFiStatusEnum e)
		{
		// Each listed state has its own sentence, sent through Localization.Translate so the shown
		// text follows the current language. The state names match the NetworkManager device
		// states, from unknown through failed.
		switch (e)
		{
			case BUWiFiStatusEnum.NM_DEVICE_STATE_UNKNOWN:
				return Localization.Translate("The device is in an unknown state.");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_UNMANAGED:
				return Localization.Translate("The device is recognized but not managed by NetworkManager.");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_UNAVAILABLE:
				return Localization.Translate("The device cannot be used (carrier off, rfkill, etc).");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_DISCONNECTED:
				return Localization.Translate("The device is not connected.");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_PREPARE:
				return Localization.Translate("The device is preparing to connect...");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_CONFIG:
				return Localization.Translate("The device is being configured...");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_NEED_AUTH:
				return Localization.Translate("The device is awaiting authentication...");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_IP_CONFIG:
				return Localization.Translate("The IP settings of the device are being configured...");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_IP_CHECK:
				return Localization.Translate("The IP configuration is being checked...");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_SECONDARIES:
				return Localization.Translate("The secondary configuration is being checked...");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_ACTIVATED:
				return Localization.Translate("The device is connected.");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_DEACTIVATING:
				return Localization.Translate("The device is deactivating...");
			case BUWiFiStatusEnum.NM_DEVICE_STATE_FAILED:
				return Localization.Translate("The device is in a failure state following an attempt to activate it.");

			default:
				// A value without a case falls back to e.ToString(), and this text is not
				// translated. That includes a number that names no member, which shows as the bare
				// number.
				return e.ToString();
		}

		}
}
}
