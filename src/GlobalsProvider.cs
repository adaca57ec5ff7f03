/*
 * Exposes the shared Globals.UI through an instance property, so it can be reached from an object
 * rather than from the static class.
 */
using ObbeNor;
using Lleap.Simulator.Update.Common;
using Lleap.Simulator.Update.Library.DeviceItems;

namespace ObbeNor
{
    class GlobalsProvider
    {
        public UI UI { get { return Globals.UI; } }
    }
}
