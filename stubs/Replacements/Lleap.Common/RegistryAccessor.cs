// Replacement for the shared abstractions library (Lleap.Common.Abstractions): registry access handed on to
// Microsoft.Win32.Registry.
using Microsoft.Win32;

namespace Lleap.Common.Abstractions
{
	public static class RegistryAccessor
	{
		public static RegistryKey LocalMachine => Registry.LocalMachine;
	}
}
