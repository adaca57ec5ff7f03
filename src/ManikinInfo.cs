/*
 * Holds one manikin entry for a selection list: its name, family type, source object, description
 * and enabled flag are fixed at construction and only read afterwards. The display strings are
 * derived from those values. Executing SelectManikinInfoCommand raises SelectManikinInfoEvent with
 * the entry itself, so a listener learns which entry was picked.
 */
using System;
using System.Windows.Input;

namespace ObbeNor
{
    class ManikinInfo
    {
        private string name;
        private ManikinFamilyType type;
        private string description;
        /// <summary>
        /// Kept as a plain object; SimMan3GCustomizeViewModel only handles entries whose source is
        /// a Tuple&lt;IPAddress, MDNSServiceItem&gt;.
        /// </summary>
        private Object source;
        private Boolean enabled;

        public ManikinInfo(string name, ManikinFamilyType type, Object source, string description, Boolean enabled)
        {
            this.name = name;
            this.type = type;
            this.source = source;
            this.description = description;
            this.enabled = enabled;
        }

        public ManikinFamilyType Type
        {
            get { return type; }
        }

        public string Name
        {
            get { return name; }
        }

        public Object Source
        {
            get { return source; }
        }
        public string Description
        {
            get { return description; }
        }


        public string ExtraInfo
        {
            get
            {
                return Tools.GetDescription(type) + ", " + description;
            }
        }

        /// <summary>
        /// The hint text depends only on the enabled flag passed to the constructor.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (IsEnabled)
                {
                    return Localization.Translate("Click to connect.");
                }
                else
                {
                    return Localization.Translate("You must first disconnect the current user in order to connect.");
                }
            }
        }

        public bool IsEnabled { get { return this.enabled; } }

        public event Action<ManikinInfo> SelectManikinInfoEvent;

        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        private void SelectManikinInfo()
        {
            SelectManikinInfoEvent?.Invoke(this);
        }

        public ICommand SelectManikinInfoCommand
        {
            get
            {
                // A new command object is built on every read of the property.
                return new DelegateCommand(o => { this.SelectManikinInfo(); }, null);
            }
        }
    }
}
