/*
 * Holds one WiFi network entry for a list, with its SSID, ad hoc flag, labels and signal strength,
 * all set once at construction. Its SelectedCommand hands the entry back to the owning
 * SimPadWifiViewModel through SelectNetwork, so selection logic stays in the parent.
 */
using System.Windows.Forms;
using System.Windows.Input;



using MessageBox = System.Windows.MessageBox;
using System.ComponentModel;
using Localization = ObbeNor.Localization;
using System.Windows.Resources;

namespace ObbeNor
{
    class SimPadWifiNetworkItem
    {
        SimPadWifiViewModel parent = null;
        /// <summary>
        /// Being static readonly, it is translated once when the type is initialized and kept
        /// afterwards.
        /// </summary>
        public static readonly string OtherNetwork = Localization.Translate("Other Network");
        public string Ssid { get; private set; }
        public bool IsLocalAdHoc { get; private set; }
        public bool IsAdhoc { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string ToolTip { get; private set; }

        /// <summary>
        /// A strength of 0 or below counts as no signal.
        /// </summary>
        public bool GotSignal
        {
            get
            {
                return SignalStrength > 0;
            }
        }

        public double SignalStrength{ get; private set; }

        public SimPadWifiNetworkItem(SimPadWifiViewModel parent, string ssid, bool isAdhoc, string name, string description, string tooltip, double signalStrength)
        {
            SignalStrength = signalStrength;
            Ssid = ssid;
            IsAdhoc = isAdhoc;
            this.parent = parent;
            Name = name;
            Description = description;
            ToolTip = tooltip;
        }

        private void Selected()
        {
            parent.SelectNetwork(this);
        }

        /// <summary>
        /// A new command is built on each read, with null passed as its can-execute predicate.
        /// </summary>
        public ICommand SelectedCommand
        {
            get
            {
                return new DelegateCommand(o =>
                {
                    Selected();
                },
                    null);
            }
        }
    }
}
