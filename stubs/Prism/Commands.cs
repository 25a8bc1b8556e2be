// Stand-in for Prism.Commands of Prism 8 (Prism.Core): DelegateCommand and DelegateCommand<T>
// as UltraStation builds them, from an execute action alone.
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Command that runs the given action; with no can-execute test it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute() => _executeMethod();

        void ICommand.Execute(object parameter) => Execute();
    }

    /// <summary>
    /// Command that passes its parameter, cast to T, to the given action.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _executeMethod((T)parameter);
    }
}
