// Replacement for the 3G simulator's update-service library (Lleap.Simulator.Update.Common): the clock
// correction for its time-based one-time codes, and the names that the program's using aliases need.
using System;

namespace Lleap.Simulator.Update.Common
{
	public static class TotpServiceStatic
	{
		/// <summary>
		/// How far the simulator's clock runs ahead of this machine's.
		/// </summary>
		public static TimeSpan TimeCorrection { get; private set; }

		public static void SetTimeCorrection(DateTime serverTimeUtc)
		{
			TimeCorrection = serverTimeUtc - DateTime.UtcNow;
		}
	}
}

namespace Lleap.Simulator.Update.Common.Element
{
	// Only using aliases name these types.
	public class Warnings
	{
	}

	public class Availability
	{
	}
}
