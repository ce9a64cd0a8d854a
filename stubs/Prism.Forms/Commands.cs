// Stand-in for Prism (Prism.Commands): DelegateCommand, written from CalvoLia's callers.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : base(_ => executeMethod()) { }
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod) => _executeMethod = executeMethod;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// Always true: this stub takes no canExecute delegate, which Prism's constructors accept.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _executeMethod(parameter == null ? default : (T)parameter);
    }
}
