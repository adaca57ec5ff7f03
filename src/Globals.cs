/*
 * Creates one shared UI instance on the first read of Globals.UI and returns that same instance on
 * every later read.
 */
using Lleap.Common.Configs;
using Lleap.Simulator.Update.Library.DeviceItems;

namespace ObbeNor
{
    static class Globals
    {
        static UI ui;

        public static UI UI
        {
            get
            {
                if (ui == null)
                {
                    ui = new UI();
                }

                return ui;
            }
        }
    }
}
