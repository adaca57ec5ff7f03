// Replacement for the shared WPF base library (Lleap.Ui.Base): a command that runs the action it is given
// and is always enabled.
using System;
using System.Windows.Input;

namespace Lleap.Ui.Base.Tools
{
	public class RelayCommand : ICommand
	{
		private readonly Action<object> _execute;

		public RelayCommand(Action<object> execute)
		{
			_execute = execute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			_execute(parameter);
		}
	}
}
