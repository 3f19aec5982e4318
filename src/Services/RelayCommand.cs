/*
 * Extends the Xamarin.Forms Command with overloads for parameterless actions and predicates,
 * wrapping them in lambdas that ignore the command parameter. It can also re-evaluate CanExecute
 * whenever a given INotifyPropertyChanged source raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Barter.Services
{
    public class RelayCommand : Xamarin.Forms.Command
    {
        public RelayCommand(Action<object> execute) : base(execute)
        {
        }

        /// <summary>
        /// Wraps the parameterless action to fit the Action&lt;object&gt; base constructor; the
        /// command parameter is discarded.
        /// </summary>
        public RelayCommand(Action execute) : this(_ => { execute(); })
        {
        }

        public RelayCommand(Action<object> execute,
                            Func<object, bool> canExecute,
                            INotifyPropertyChanged PropertyListener = null) : base(execute, canExecute)
        {
            if (PropertyListener != null)
            {
                // Any PropertyChanged event, whatever the property name, calls ChangeCanExecute,
                // so bound controls re-query canExecute. The listener's event keeps a reference to
                // this command.
                PropertyListener.PropertyChanged += (e, o) => { ChangeCanExecute(); };
            }
        }

        /// <summary>
        /// Wraps both delegates to ignore the parameter and reuses the listener wiring above.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute, INotifyPropertyChanged PropertyListener = null) : this(_ => { execute(); }, _ => canExecute(), PropertyListener)
        {
        }
    }
}
