/*
 * Implements ICommand by passing Execute and CanExecute to supplied delegates, and treats a
 * missing predicate as always executable. CanExecuteChanged handlers are registered both with
 * CommandManager.RequerySuggested and with an internal event. This way they hear global requeries
 * as well as explicit OnCanExecuteChanged calls. Destroy swaps both delegates for no-ops.
 */
using System;
using System.Windows.Input;

namespace Elvadex.Common.Gui
{
	public class RelayCommand : ICommand
	{
		#region Properties

		public string Name { get; protected set; }

		#endregion

		#region Constructors

		public RelayCommand(Action<object> execute) : this(execute, DefaultCanExecute){ }

		public RelayCommand(Action<object> execute, Predicate<object> canExecute) : this(null, execute, canExecute){ }

		public RelayCommand(string name, Action<object> execute, Predicate<object> canExecute)
		{
			this.Name = name;
			
			// A null action is rejected because Execute calls it without a check.
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}

			if (canExecute == null)
			{
				canExecute = DefaultCanExecute;
			}

			this.execute = execute;
			this.canExecute = canExecute;
		}

		/// <summary>
		/// Leaves both delegates null for subclasses to assign; until then CanExecute returns false
		/// and Execute would throw.
		/// </summary>
		protected RelayCommand()
		{
			
		}

		#endregion

		#region Members

		protected Predicate<object> canExecute;
		protected Action<object> execute;

		#endregion

		#region ICommand Members

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; this.CanExecuteChangedInternal += value; }
			remove { CommandManager.RequerySuggested -= value; this.CanExecuteChangedInternal -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return this.canExecute != null && this.canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			this.execute(parameter);
		}

		#endregion

		#region Private

		private event EventHandler CanExecuteChangedInternal;

		public void OnCanExecuteChanged()
		{
			// Copied to a local so the null check and the invocation see the same handler list.
			EventHandler handler = this.CanExecuteChangedInternal;
			
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public void Destroy()
		{
			// After Destroy, CanExecute always returns false and Execute does nothing.
			this.canExecute = _ => false;
			this.execute = _ => { return; };
		}

		private static bool DefaultCanExecute(object parameter)
		{
			return true;
		}

		#endregion
	}
}
