using System.Windows;
using System.Windows.Controls;

namespace ObbeNor
{
  /// <summary>
  /// Interaction logic for ErrorView.xaml
  /// </summary>
  public partial class ErrorView : UserControl
  {
    public ErrorView()
    {
      InitializeComponent();
    }
  }
}
