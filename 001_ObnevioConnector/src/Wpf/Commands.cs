using System;
using System.Windows.Input;

namespace Obnevio.Connector.Wpf
{
    /// <summary>
    /// Command bound to the overlay and continue menus; the parameter is the flow id.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public ActionCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    /// <summary>
    /// Parameterless command of the wizard pages.
    /// </summary>
    public class WizardCommand : ActionCommand
    {
        public WizardCommand(Action execute, Func<bool> canExecute)
            : base(p => execute(), canExecute == null ? (Predicate<object>)null : p => canExecute())
        {
        }
    }
}
