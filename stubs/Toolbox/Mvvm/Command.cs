// Stand-in for Toolbox.Portable's MVVM command (the package is not served here).
using System;
using System.Windows.Input;

namespace Toolbox.Portable.Mvvm
{
    public class Command : ICommand
    {
        private readonly Action _execute;

        public Command(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
