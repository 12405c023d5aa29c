using System;
using System.Windows.Input;

namespace Launcher.Models
{
    /// <summary>Class that acts as a quick binding middle man between a WPF control and the application code.</summary>
    public class DelegateCommand : ICommand
    {
        public Action<object> CommandAction { get; set; }

        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            // Throws if CommandAction was never set.
            CommandAction(parameter);
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate set, the command can always execute.
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        public event EventHandler CanExecuteChanged
        {
            // Re-evaluation is driven by WPF's CommandManager requery, not by this class raising
            // the event.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
