/*
 * Backs the FlashParcs execute-action form: it holds a list of named commands, and the FlashParcs
 * revenue control view model reads that list to decide whether its execute-action button is
 * enabled. The list starts empty, so until entries are added the parent treats execute-action as
 * unavailable. The form is placed in the parent's action panel and returns to the menu through the
 * BackCommandAction the parent assigns.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.FlashParcs
{
	internal class FlashParcsActionViewModel : BaseActionViewModel
	{
		private readonly RevenueAnalyticsTracker _analyticsTracker;
		private readonly IAutofillingDataPublisher _autofillingDataPublisher;
		/// <summary>
		/// Backing field for IsActionPanelMode; it is changed only through the property so bindings
		/// get notified.
		/// </summary>
		private bool _isActionPanelMode;

		public override string? CommandDisplayName => "Execute action";

		public FlashParcsActionUserControl UserControl { get; set; }

		public override ICommand ApplyCommand => new ErrorHandlingDelegateCommand(() =>
		{ }, () => false);

		public bool IsActionPanelMode
		{
			get => _isActionPanelMode;
			set
			{
				_isActionPanelMode = value;
				// Raising the change notification is what lets bound views react when the mode
				// flips.
				OnPropertyChanged(nameof(IsActionPanelMode));
			}
		}

		/// <summary>
		/// Count is read by FlashParcsRevenueControlViewModel.IsExecuteActionEnabled, so an empty
		/// list makes that check return false.
		/// </summary>
		public List<FlashParcsAction> Actions { get; private set; } = new List<FlashParcsAction>();

		public FlashParcsActionViewModel(
			IRevenueControlClient revenueControlClient,
			RevenueControlSettings revenueControlSettings,
			RevenueAnalyticsTracker analyticsTracker,
			IWpfNotificationsService wpfNotifications,
			ILogger logger,
			IAutofillingDataPublisher autofillingDataPublisher)
			: base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
		{
			_analyticsTracker = analyticsTracker;
			_autofillingDataPublisher = autofillingDataPublisher;

			Actions = new List<FlashParcsAction>();
		}

		public override IRevenueControlCommandParams GetRevenueControlCommandParams()
		{
			return null;
		}

		/// <summary>
		/// Pairs a display name with the command to run; both have private setters, so they are
		/// fixed once constructed.
		/// </summary>
		public class FlashParcsAction
		{
			public string Name { get; private set; }
			public ICommand Action { get; private set; }

			public FlashParcsAction(string name, ICommand action)
			{
				Name = name;
				Action = action;
			}
		}
	}
}
