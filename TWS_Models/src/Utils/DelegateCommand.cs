using System;
using System.Windows.Input;

namespace TWS_Models.Utils
{
	/// <summary>
	/// Command that runs the given action; it can always execute.
	/// </summary>
	public class DelegateCommand : ICommand
	{
		private readonly Action _execute;

		public DelegateCommand(Action execute)
		{
			_execute = execute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			_execute();
		}
	}

	/// <summary>
	/// Command that runs the given action with its parameter cast to T; it can always execute.
	/// </summary>
	public class DelegateCommand<T> : ICommand
	{
		private readonly Action<T> _execute;

		public DelegateCommand(Action<T> execute)
		{
			_execute = execute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			_execute((T)parameter);
		}
	}
}
