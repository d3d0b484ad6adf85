using System;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace belreren.Classes
{
    public sealed class RelayCommand<T> : IRelayCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        /// <summary>
        /// Instantiates a new <see cref="RelayCommand{T}"/> instance.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<T> execute) : this(execute, DefaultCanExecute)
        {
        }

        /// <summary>
        /// Instantiates a new <see cref="RelayCommand{T}"/> instance.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute ?? 
                throw new ArgumentNullException(nameof(execute));

            _canExecute = canExecute;
        }

        private event EventHandler? CanExecuteChangedInternal;

        /// <inheritdoc/>
        public event EventHandler? CanExecuteChanged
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

        /// <inheritdoc/>
        public void NotifyCanExecuteChanged()
        {
            CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The default <see cref="Predicate{T}"/> to use when instantiating a command.
        /// </summary>
        private static bool DefaultCanExecute(T parameter) => true;

        public void Execute(object parameter) => Execute((T)parameter);

        /// <inheritdoc/>
        public void Execute(T parameter) => _execute(parameter);


        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(object parameter) => (parameter == null ? default(T) == null : parameter is T) && CanExecute((T)parameter);

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) == true;
    }
}
