/*
 * Provides Prism commands, one taking a parameter and one parameterless, that catch exceptions
 * thrown by CanExecute and Execute and show them in a message box through ErrorHelper. Each
 * exception can be labelled with an optional command description. Overloads that take a Func
 * returning a Task wrap the delegate in an async lambda with its own try/catch. That lambda is
 * needed because, once the work passes its first await, a fault no longer reaches the catch in
 * Execute. A failing CanExecute reports the error and disables the command by returning false.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;

namespace Jalvorix.IxroNor.Agent.Infrastructure;

internal class ErrorHandlingDelegateCommand<T> : DelegateCommand<T>
{
	private readonly string _commandDescription;

	public ErrorHandlingDelegateCommand(
		Action<T> executeMethod,
		string commandDescription = null) : base(executeMethod)
	{
		_commandDescription = commandDescription;
	}

	public ErrorHandlingDelegateCommand(
		Action<T> executeMethod,
		Func<T, bool> canExecuteMethod,
		string commandDescription = null) : base(executeMethod, canExecuteMethod)
	{
		_commandDescription = commandDescription;
	}

	/// <summary>
	/// The lambda uses the constructor argument because the field cannot be read before the base
	/// constructor runs.
	/// </summary>
	public ErrorHandlingDelegateCommand(
		Func<T, Task> executeMethod,
		string commandDescription = null) : base(new Action<T>(async x =>
	{
		try
		{
			await executeMethod(x);
		}
		catch (Exception ex)
		{
			// This catches faults raised after an await, which the catch in Execute never sees.
			ErrorHelper.ShowError(ex, commandDescription);
		}
	}))
	{
		_commandDescription = commandDescription;
	}

	public ErrorHandlingDelegateCommand(
		Func<T, Task> executeMethod,
		Func<T, bool> canExecuteMethod,
		string commandDescription = null) : base(new Action<T>(async x =>
	{
		try
		{
			await executeMethod(x);
		}
		catch (Exception ex)
		{
			ErrorHelper.ShowError(ex, commandDescription);
		}
	}), canExecuteMethod)
	{
		_commandDescription = commandDescription;
	}

	/// <summary>
	/// An exception thrown by the can-execute predicate is shown and turned into false, so the
	/// bound control is disabled.
	/// </summary>
	protected override bool CanExecute(object parameter)
	{
		try
		{
			return base.CanExecute(parameter);
		}
		catch (Exception ex)
		{
			ErrorHelper.ShowError(ex, _commandDescription);
			return false;
		}
	}

	/// <summary>
	/// This catches only what the execute delegate throws synchronously. For the async overloads,
	/// that is just the part before their first await.
	/// </summary>
	protected override void Execute(object parameter)
	{
		try
		{
			base.Execute(parameter);
		}
		catch (Exception ex)
		{
			ErrorHelper.ShowError(ex, _commandDescription);
		}
	}
}

/// <summary>
/// The parameterless counterpart, with the same wrapping and error handling as above.
/// </summary>
internal class ErrorHandlingDelegateCommand : DelegateCommand
{
	private readonly string _commandDescription;

	public ErrorHandlingDelegateCommand(
		Action executeMethod,
		string commandDescription = null) : base(executeMethod)
	{
		_commandDescription = commandDescription;
	}

	public ErrorHandlingDelegateCommand(
		Action executeMethod,
		Func<bool> canExecuteMethod,
		string commandDescription = null) : base(executeMethod, canExecuteMethod)
	{
		_commandDescription = commandDescription;
	}

	public ErrorHandlingDelegateCommand(
		Func<Task> executeMethod,
		string commandDescription = null) : base(new Action(async () =>
	{
		try
		{
			await executeMethod();
		}
		catch (Exception ex)
		{
			ErrorHelper.ShowError(ex, commandDescription);
		}
	}))
	{
		_commandDescription = commandDescription;
	}

	public ErrorHandlingDelegateCommand(
		Func<Task> executeMethod,
		Func<bool> canExecuteMethod,
		string commandDescription = null) : base(new Action(async () =>
	{
		try
		{
			await executeMethod();
		}
		catch (Exception ex)
		{
			ErrorHelper.ShowError(ex, commandDescription);
		}
	}), canExecuteMethod)
	{
		_commandDescription = commandDescription;
	}

	protected override bool CanExecute(object parameter)
	{
		try
		{
			return base.CanExecute(parameter);
		}
		catch (Exception ex)
		{
			ErrorHelper.ShowError(ex, _commandDescription);
			return false;
		}
	}

	protected override void Execute(object parameter)
	{
		try
		{
			base.Execute(parameter);
		}
		catch (Exception ex)
		{
			ErrorHelper.ShowError(ex, _commandDescription);
		}
	}
}

/// <summary>
/// Builds the message text and shows it modally, so the calling thread waits until the user closes
/// the box.
/// </summary>
internal static class ErrorHelper
{
	internal static void ShowError(Exception exc, string commandDescription,
		string captionText = "Command handler.")
	{
		ShowError(exc.Message, commandDescription, captionText);
	}

	internal static void ShowError(
		string errorMessage,
		string commandDescription,
		string captionText = "Command handler.")
	{
		// Message "boom" with description "Save" reads "Command execution failed: boom. Command
		// description: Save". Without a description, the text ends after "boom. ".
		System.Windows.MessageBox.Show(
			"Command execution failed: " + errorMessage + ". " +
			(string.IsNullOrEmpty(commandDescription) ? "" : "Command description: " + commandDescription),
			captionText);
	}
}
