// Replacement for the 3G simulator's update-service library (Lleap.Simulator.Update.Common): the program
// names this class only in a using alias, so it stays empty.
namespace Lleap.Simulator.Update.Common
{
	public static class Tools
	{
	}
}
