/*
 * Adapts delegates to WPF's ICommand. Execute hands the parameter to the stored action and
 * CanExecute asks the optional predicate. The non-generic subclass wraps parameterless delegates.
 * Change notices go through CommandManager's requery event and a private event, and
 * RaiseCanExecuteChanged fires both.
 */
using System;
using System.Windows.Input;

namespace BelveTor
{
    public class DelegateCommand<T> : ICommand where T : class
    {
        private readonly Action<T> _execute = null;
        /// <summary>
        /// Takes object rather than T, so it sees the raw parameter. Null means the command can
        /// always run.
        /// </summary>
        private readonly Predicate<object> _canExecute = null;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Each handler joins both WPF's global requery event and the private event, so
                // RaiseCanExecuteChanged can reach it through both.
                CommandManager.RequerySuggested += value;
                CanExecuteChangedField += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
                CanExecuteChangedField -= value;
            }
        }

        private event EventHandler CanExecuteChangedField;

        public void Execute(object parameter)
        {
            // A parameter that is not a T arrives as null.
            _execute(parameter as T);
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();

            EventHandler canExecuteChangedHandler = CanExecuteChangedField;
            if (canExecuteChangedHandler != null)
            {
                BelveTor.ViewModel.ViewModelBase.Invoke(() => canExecuteChangedHandler(this, EventArgs.Empty));
            }
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
            : this(_ => execute(), _ => canExecute == null || canExecute())
        {
        }

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
            : base(execute, canExecute)
        {
        }
    }
}
