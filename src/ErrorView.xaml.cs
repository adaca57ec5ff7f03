using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;

namespace ObbeNor
{
  /// <summary>
  /// Interaction logic for ErrorView.xaml
  /// </summary>
  public partial class ErrorView : LleapBaseSpecialIotUserControl
  {
    public ErrorView()
    {
      InitializeComponent();
    }
  }
}
