/*
 * Wraps an Action and an optional predicate as a command; each handler added to CanExecuteChanged
 * joins both the WPF RequerySuggested event and a private event, so it fires on automatic requery
 * and when NotifyCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;

namespace belreren.Classes
{
    public sealed class RelayCommand : IRelayCommand
    {
        readonly Action _execute = null;
        readonly Func<bool> _canExecute = null;

        /// <summary>
        /// With no predicate given, the command can always execute.
        /// </summary>
        public RelayCommand(Action execute) : this(execute, DefaultCanExecute)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            _execute = execute;
            // A null canExecute is accepted and makes CanExecute return false.
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                CanExecuteChangedInternal += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
                CanExecuteChangedInternal -= value;
            }
        }

        private event EventHandler CanExecuteChangedInternal;

        /// <summary>
        /// Raises only the private event, reaching just the handlers added through
        /// CanExecuteChanged.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);
        }

        private static bool DefaultCanExecute()
        {
            return true;
        }

        /// <summary>
        /// The command parameter is ignored, and CanExecute is not checked before running.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(object parameter)
        {
            return _canExecute != null && _canExecute();
        }
    }
}
