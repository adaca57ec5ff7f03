// Replacement for the shared WPF base library (Lleap.Ui.Base): the program names these namespaces only in
// using lines, so each holds one empty type.
namespace Lleap.Ui.Base.Bases.Views
{
	public static class ViewsNamespace
	{
	}
}

namespace Lleap.Ui.Base.Bases.Models
{
	public static class ModelsNamespace
	{
	}
}
