/*
 * A Prism DelegateCommand that raises CanExecuteChanged asynchronously on the WPF application
 * dispatcher, so requeries triggered from background threads reach bound controls on the UI
 * thread.
 */
using System;
using System.Windows;
using Prism.Commands;

namespace Jalvorix.IxroNor.Agent.Infrastructure;

internal class DispatcherDelegateCommand<T> : DelegateCommand<T>
{
	public DispatcherDelegateCommand(Action<T> executeMethod) : base(executeMethod) { }
	public DispatcherDelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) : base(executeMethod, canExecuteMethod) { }

	/// <summary>
	/// This overriding event has its own handler list, so handlers are raised only through
	/// OnCanExecuteChanged below.
	/// </summary>
	public override event EventHandler? CanExecuteChanged;

	protected override void OnCanExecuteChanged()
	{
		var handler = CanExecuteChanged;
		if (handler != null)
		{
			// InvokeAsync only queues the call and returns at once. It needs Application.Current
			// to be set.
			Application.Current.Dispatcher.InvokeAsync(() =>
			{
				handler(this, EventArgs.Empty);
			});
		}
	}
}
