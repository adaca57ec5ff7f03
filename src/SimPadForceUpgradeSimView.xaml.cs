/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;
using Lleap.Ui.Base.Bases.Views;

namespace ObbeNor
{
	/// <summary>
	/// Interaction logic for SimPadForceUpgradeSimView.xaml
	/// </summary>
	public partial class SimPadForceUpgradeSimView : LleapBaseSpecialIotUserControl
	{
		public SimPadForceUpgradeSimView()
		{
			InitializeComponent();
		}
	}
}
