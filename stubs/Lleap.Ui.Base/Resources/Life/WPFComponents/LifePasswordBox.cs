// Replacement for the shared WPF base library (Lleap.Ui.Base): a password box whose PasswordBox.PasswordChanged
// event reaches the handlers set on it, with the typed Password.
using System.Windows.Controls;

namespace Lleap.Ui.Base.Resources.Life.WPFComponents
{
	public class LifePasswordBox : UserControl
	{
		private readonly PasswordBox _box = new PasswordBox();

		public LifePasswordBox()
		{
			Content = _box;
		}

		public string Password => _box.Password;
	}
}
