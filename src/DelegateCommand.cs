/*
 * Wraps a pair of delegates as a WPF ICommand: Execute forwards to the action, and CanExecute runs
 * the optional predicate, caches its last result and raises CanExecuteChanged whenever that result
 * flips. Without a predicate the command can always execute, and the event is never raised from
 * here.
 */
using System;
using System.Windows.Input;

namespace ObbeNor
{
    public class DelegateCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        private Func<object, bool> canExecute;
        private Action<object> executeAction;
        /// <summary>
        /// Last value the predicate returned; it starts false, so a first predicate result of true
        /// raises CanExecuteChanged.
        /// </summary>
        private bool canExecuteCache;

        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecute = null)
        {
            this.executeAction = executeAction;
            this.canExecute = canExecute;
        }

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            if (canExecute == null)
            {
                return true;
            }

            bool result = canExecute(parameter);

            if (canExecuteCache != result)
            {
                canExecuteCache = result;
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, new EventArgs());
                }
            }

            return canExecuteCache;
        }

        public void Execute(object parameter)
        {
            executeAction(parameter);
        }

        #endregion
    }
}
