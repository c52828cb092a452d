/*
 * Lets a WPF command class be used straight from XAML as a markup extension that yields one shared
 * instance of T, while CanExecuteChanged hooks CommandManager.RequerySuggested so WPF re-queries
 * CanExecute.
 */
using System;
using System.Windows.Input;
using System.Windows.Markup;
namespace Obnevio.Connector.Commands
{
    /// <summary>
    /// A base command to provde singleton and markup extension function to the command class
    /// </summary>
    public abstract class CommandBase<T> : MarkupExtension, ICommand where T : class, ICommand, new()
    {
        /// <summary>
        /// A static field in a generic class exists once per closed type, so each T keeps its own
        /// instance, created on the first ProvideValue call.
        /// </summary>
        private static T command;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public abstract void Execute(Object parameter);
        public abstract bool CanExecute(Object parameter);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (command == null)
            { command = new T(); }

            return command;
        }
    }
}
