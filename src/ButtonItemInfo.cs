/*
 * Plain data for one button: its label, extra text, the command run on click and whether it needs
 * admin mode, which HelpFind3GViewModel uses to sort buttons between shown and hidden lists.
 */
using System.Windows.Input;

namespace ObbeNor
{
    public class ButtonItemInfo
    {
        public bool RequiresAdminMode { get; set; }
        public string Name { get; set; }
        public string ExtraInfo { get; set; }
        public ICommand ClickCommand { get; set; }

        public ButtonItemInfo()
        {
        }

        public ButtonItemInfo(string aName, string aInfo, ICommand aCommand, bool requireAdminMode = false)
        {
            this.Name = aName;
            this.ExtraInfo = aInfo;
            this.ClickCommand = aCommand;
            this.RequiresAdminMode = requireAdminMode;
        }
    }
}
