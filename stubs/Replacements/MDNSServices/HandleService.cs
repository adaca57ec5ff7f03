// Stand-in for the Windows Bonjour system service (MDNSServices.HandleService). Browsing here needs no
// system service (see BonjourResolver), so it always reports the service running.
namespace MDNSServices
{
	public static class HandleService
	{
		public enum ServiceStatus_t
		{
			StatusUnknown,
			StatusStopped,
			StatusRunning,
		}

		public static ServiceStatus_t getStatus
		{
			get { return ServiceStatus_t.StatusRunning; }
		}

		/// <summary>
		/// Returns null once the service runs, else the reason it did not start.
		/// </summary>
		public static string startService()
		{
			return null;
		}

		public static void installService()
		{
		}
	}
}
