/*
 * Runs one vendor action on a lane, chosen before this model is built. The action's default
 * parameters are copied into editable parameter models. The apply command can run only while an
 * action is selected, and it does nothing while any parameter reports errors. The request is built
 * from the action's command plus the edited name/value pairs. IsExecuting is raised around the
 * call, and a successful result is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

internal class ParkingBaseSimpleActionViewModel : Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common.BaseActionViewModel
{
	private readonly RevenueAnalyticsTracker _analyticsTracker;

	private readonly Lane _lane;

	private List<ParkingBaseParameterViewModel> _actionParameters = new List<ParkingBaseParameterViewModel>();

	private bool _isExecuting;

	private ParkingBaseSpecificAction? _selectedAction;

	/// <summary>
	/// Uses the mapped display name when one exists. Example: an unmapped command falls back to its
	/// enum name, and no selected action gives "unknown".
	/// </summary>
	public override string CommandDisplayName
	{
		get
		{
			string value;
			if (_selectedAction == null || !ParkingBaseCommandMapping.ActionToDisplayName.TryGetValue(_selectedAction.Command, out value))
			{
				return _selectedAction?.Command.ToString() ?? "unknown";
			}
			return value;
		}
	}

	public bool IsExecuting
	{
		get
		{
			return _isExecuting;
		}
		set
		{
			_isExecuting = value;
			OnPropertyChanged("IsExecuting");
		}
	}

	/// <summary>
	/// The setter rebuilds ActionParameters from the new action's defaults.
	/// </summary>
	public ParkingBaseSpecificAction? SelectedAction
	{
		get
		{
			return _selectedAction;
		}
		set
		{
			_selectedAction = value;
			OnPropertyChanged("SelectedAction");
			UpdateActionProperties();
		}
	}

	public List<ParkingBaseParameterViewModel> ActionParameters
	{
		get
		{
			return _actionParameters;
		}
		set
		{
			_actionParameters = value;
			OnPropertyChanged("ActionParameters");
		}
	}

	/// <summary>
	/// True when any parameter reports errors; an empty list gives false.
	/// </summary>
	public override bool HasErrors => ActionParameters.Any((ParkingBaseParameterViewModel ap) => ap.HasErrors);

	/// <summary>
	/// A new command is built on each read. ObservesProperty re-queries CanExecute whenever
	/// SelectedAction changes.
	/// </summary>
	public override ICommand ApplyCommand => new ErrorHandlingDelegateCommand(async delegate
	{
		await OnApplyCommand();
	}, () => SelectedAction != null, CommandDisplayName).ObservesProperty(() => SelectedAction);

	public ParkingBaseSimpleActionViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ParkingBaseSpecificAction selectedAction, Lane lane, ILogger logger)
		: base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
	{
		_analyticsTracker = analyticsTracker;
		_lane = lane;
		ActionParameters = new List<ParkingBaseParameterViewModel>();
		// Assigned through the property so that UpdateActionProperties fills the parameters during
		// construction.
		SelectedAction = selectedAction;
	}

	/// <summary>
	/// Copies each key/value pair of the action's Parameters into a new parameter model. When the
	/// action or its Parameters is null, the current list is left in place.
	/// </summary>
	private void UpdateActionProperties()
	{
		if (_selectedAction?.Parameters != null)
		{
			ActionParameters = _selectedAction.Parameters.Select((KeyValuePair<string, string> parameter) => new ParkingBaseParameterViewModel
			{
				Name = parameter.Key,
				Value = parameter.Value
			}).ToList();
		}
	}

	/// <summary>
	/// Returns silently when there are errors or no action. The finally block resets IsExecuting
	/// even if ExecuteCommand throws. Only a successful response with non-empty content is logged,
	/// and other outcomes are not reported here.
	/// </summary>
	private async Task OnApplyCommand()
	{
		if (!HasErrors && _selectedAction != null)
		{
			try
			{
				IsExecuting = true;
				ParkingBaseExecuteActionResponse response = await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(null, commandName: CommandDisplayName);
				if (response != null && response.Success && !string.IsNullOrEmpty(response.ResponseContent) && SelectedAction != null)
				{
					_logger.LogInformation("ParkingBase action '{Action}' executed successfully on lane '{LaneName}'", SelectedAction.Command, _lane.Id);
				}
			}
			finally
			{
				IsExecuting = false;
			}
		}
	}

	/// <summary>
	/// ToDictionary throws ArgumentException if two parameters share a name. Without a selected
	/// action, no request can be built, so this throws.
	/// </summary>
	public override IRevenueControlCommandParams GetRevenueControlCommandParams()
	{
		if (SelectedAction != null)
		{
			return new ParkingBaseExecuteActionCommandParams
			{
				Command = SelectedAction.Command,
				Parameters = ActionParameters.ToDictionary((ParkingBaseParameterViewModel p) => p.Name, (ParkingBaseParameterViewModel p) => p.Value)
			};
		}
		throw new InvalidOperationException("Action should be selected.");
	}
}
