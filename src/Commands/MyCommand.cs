/*
 * Wraps an action and an optional predicate as a WPF ICommand. Execute calls the action only when
 * it is set and CanExecute passes. With no predicate, CanExecute returns true and
 * CanExecuteChanged handlers are never attached, so such a command is never requeried.
 */
using System;
using System.Windows.Input;

namespace valrarex.Commands
{
    public class MyCommand : ICommand
    {
        private Func<object, bool> _canExecute;
        private Action<object> _execute;

        /// <summary>
        /// With a predicate, handlers go to CommandManager.RequerySuggested, so WPF re-checks
        /// CanExecute on its own requery passes and the command never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }

            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public MyCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public MyCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }


        public bool CanExecute(object parameter)
        {
            if (_canExecute == null) return true;

            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            if (_execute != null && this.CanExecute(parameter))
            {
                _execute(parameter);
            }
        }
    }
}
