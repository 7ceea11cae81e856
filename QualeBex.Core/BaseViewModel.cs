/*
 * Gives view models change notification and a guard that keeps an async command from overlapping
 * itself, and wraps delegates as ICommand objects whose CanExecute always returns true. RunCommand
 * reads a bool property through a lambda, sets it true while the action runs and resets it
 * afterwards, so a second call made during the run returns at once.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TORMELIN.Core
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged and guards long-running commands.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs the action while the flag property is true; skips it if the flag is already set.
        /// </summary>
        protected async Task RunCommand(Expression<Func<bool>> updatingFlag, Func<Task> action)
        {
            // The lambda must be a plain property access such as () => IsBusy; any other
            // expression makes these casts throw.
            PropertyInfo property = (PropertyInfo)((MemberExpression)updatingFlag.Body).Member;
            if ((bool)property.GetValue(this))
            {
                return;
            }
            property.SetValue(this, true);
            try
            {
                await action();
            }
            finally
            {
                // The reset sits in finally so that a failing action doesn't leave the flag true
                // and block every later run.
                property.SetValue(this, false);
            }
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action _action;

        /// <summary>
        /// The empty handler means the event is never null.
        /// </summary>
        public event EventHandler CanExecuteChanged = (sender, e) => { };

        public RelayCommand(Action action)
        {
            _action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }

    public class RelayParameterizedCommand : ICommand
    {
        private readonly Action<object> _action;

        public event EventHandler CanExecuteChanged = (sender, e) => { };

        public RelayParameterizedCommand(Action<object> action)
        {
            _action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
