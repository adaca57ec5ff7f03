// Replacement for the 3G simulator's update-service library (Lleap.Simulator.Update.Common): the call that
// hands it the simulator's clock, and the names that the program's using aliases need.
using System;

namespace Lleap.Simulator.Update.Common
{
	public static class TotpServiceStatic
	{
		/// <summary>
		/// The correction is for the time-based one-time codes, which nothing that the program calls
		/// makes, so nothing is kept.
		/// </summary>
		public static void SetTimeCorrection(DateTime serverTimeUtc)
		{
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
