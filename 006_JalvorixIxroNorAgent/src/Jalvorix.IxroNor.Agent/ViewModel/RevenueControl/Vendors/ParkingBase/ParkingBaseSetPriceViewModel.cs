/*
 * Drives a two-stage ticket screen for one lot. The search form's fields become the get-tickets
 * parameters, and the apply command loads matching tickets as JSON, passes them through
 * AdjustTimes with the call-center offset and the lot's time zone, and switches from the form to
 * the results grid when any are found. From a grid row the user can open a detail view, autofill
 * from a ticket, or send the ticket to the kiosk with a SendToKiosk command, which counts as a
 * success only when the vendor answers "true". IsSearchEnter, SelectedTicketVM and Tickets
 * together decide whether the form, the grid or the details are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Telerik.Windows.Controls.GridView;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Converters;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase;

internal class ParkingBaseSetPriceViewModel : Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common.BaseActionViewModel
{
	private readonly RevenueAnalyticsTracker _analyticsTracker;

	private readonly IAutofillingDataPublisher _autofillingDataPublisher;

	private readonly ICallCenterTimeOffsetProvider _callCenterTimeOffsetProvider;

	/// <summary>
	/// Supplies the time zone used to adjust ticket times after each search.
	/// </summary>
	private readonly Lot _lot;

	/// <summary>
	/// Bound to the search form. Its values are read when GetRevenueControlCommandParams builds the
	/// request, and the whole object is attached to the search analytics event.
	/// </summary>
	public ParkingBaseSearchTicketParamsViewModel SearchTicketParams { get; set; } = new ParkingBaseSearchTicketParamsViewModel();

	private List<Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket>? _tickets;

	/// <summary>
	/// Starts true so the screen opens on the search form rather than on an empty grid.
	/// </summary>
	private bool _isSearchEnter = true;

	private bool _isTicketsNotFoundVisible;

	private Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket? _selectedTicket;

	/// <summary>
	/// The setter also raises IsGridResultVisible, because that property is computed from this one
	/// and has no change notification of its own.
	/// </summary>
	public bool IsSearchEnter
	{
		get
		{
			return _isSearchEnter;
		}
		set
		{
			_isSearchEnter = value;
			OnPropertyChanged("IsSearchEnter");
			OnPropertyChanged("IsGridResultVisible");
		}
	}

	/// <summary>
	/// The grid shows only in results mode with no detail view open. IsSearchEnter false with
	/// SelectedTicketVM null gives true, while either the search form or an open ticket gives
	/// false.
	/// </summary>
	public bool IsGridResultVisible
	{
		get
		{
			if (!IsSearchEnter)
			{
				return SelectedTicketVM == null;
			}
			return false;
		}
	}

	public List<Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket> Tickets
	{
		get
		{
			return _tickets;
		}
		set
		{
			_tickets = value;
			OnPropertyChanged("Tickets");
		}
	}

	public bool IsTicketsNotFoundVisible
	{
		get
		{
			return _isTicketsNotFoundVisible;
		}
		set
		{
			_isTicketsNotFoundVisible = value;
			OnPropertyChanged("IsTicketsNotFoundVisible");
		}
	}

	/// <summary>
	/// The setter also raises DetailsSelected, which is read straight from the backing field.
	/// </summary>
	public Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket? SelectedTicket
	{
		get
		{
			return _selectedTicket;
		}
		set
		{
			_selectedTicket = value;
			OnPropertyChanged("SelectedTicket");
			OnPropertyChanged("DetailsSelected");
		}
	}

	/// <summary>
	/// Plain auto-property with no change notification. Every place that assigns it raises
	/// SelectedTicketVM and IsGridResultVisible by hand afterwards.
	/// </summary>
	public ParkingBaseTicketDetailsViewModel? SelectedTicketVM { get; set; }

	public bool DetailsSelected => _selectedTicket != null;

	public override string CommandDisplayName => "Set Price";

	/// <summary>
	/// Each read of this property builds a new command. When the response is missing or
	/// unsuccessful, the screen state is left as it was, but the analytics event is still sent.
	/// </summary>
	public override ICommand ApplyCommand => ApplyCommandWithLoading(async delegate
	{
		ParkingBaseShowTicketInfoResponse parkingBaseShowTicketInfoResponse = await ExecuteCommand<ShowTicketInfoRequest, ParkingBaseShowTicketInfoResponse>(null);
		if (parkingBaseShowTicketInfoResponse?.Success ?? false)
		{
			string responseContent = parkingBaseShowTicketInfoResponse.ResponseContent;
			// Null or empty content is treated as no matches and is not passed to the
			// deserializer.
			if (responseContent != null && !string.IsNullOrEmpty(responseContent))
			{
				Tickets = ParkingBaseTimesConverterHelper.AdjustTimes(JsonSerializer.Deserialize<List<Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket>>(responseContent, ParkingBaseParksConverter.JsonDefaultOptions)!, _callCenterTimeOffsetProvider, _lot.TimeZone);
			}
			else
			{
				Tickets = new List<Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket>();
			}
			// Example: three tickets give hasTickets true, which hides the not-found note and
			// leaves the search form, so the grid appears. An empty list keeps the form up and
			// shows the note.
			bool hasTickets = Tickets != null && Tickets.Any();
			IsTicketsNotFoundVisible = !hasTickets;
			IsSearchEnter = !hasTickets;
		}
		_analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ShowTicket, new
		{
			SearchTicketParams = SearchTicketParams
		});
	}, CommandDisplayName);

	/// <summary>
	/// Returns to a blank search form by clearing the results, the not-found note and any open
	/// ticket. It then raises the two properties that do not notify on their own.
	/// </summary>
	public ICommand NewSearchCommand => new ErrorHandlingDelegateCommand(delegate
	{
		IsSearchEnter = true;
		Tickets = null;
		IsTicketsNotFoundVisible = false;
		SelectedTicket = null;
		SelectedTicketVM = null;
		OnPropertyChanged("SelectedTicketVM");
		OnPropertyChanged("IsGridResultVisible");
	});

	/// <summary>
	/// Closes the detail view but keeps Tickets and IsSearchEnter, so the previous grid reappears.
	/// </summary>
	public ICommand BackToResultsCommand => new ErrorHandlingDelegateCommand(delegate
	{
		SelectedTicket = null;
		SelectedTicketVM = null;
		OnPropertyChanged("SelectedTicketVM");
		OnPropertyChanged("IsGridResultVisible");
	});

	/// <summary>
	/// CanExecute is always true; a row that carries no ticket is handled inside
	/// OnDetailsClickCommand.
	/// </summary>
	public ICommand DetailsCommand => new DelegateCommand<GridViewRow>(delegate(GridViewRow? p)
	{
		OnDetailsClickCommand(p);
	}, (GridViewRow? p) => true);

	public ICommand SetPriceCommand => new DelegateCommand<GridViewRow>(async delegate(GridViewRow? p)
	{
		await OnSetPriceClickCommand(p);
	}, (GridViewRow? p) => true);

	public ParkingBaseSetPriceViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, RevenueAnalyticsTracker analyticsTracker, IWpfNotificationsService wpfNotifications, ILogger logger, IAutofillingDataPublisher autofillingDataPublisher, ICallCenterTimeOffsetProvider callCenterTimeOffsetProvider, Lot lot)
		: base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
	{
		_analyticsTracker = analyticsTracker;
		_autofillingDataPublisher = autofillingDataPublisher;
		_callCenterTimeOffsetProvider = callCenterTimeOffsetProvider;
		_lot = lot;
	}

	/// <summary>
	/// Opens the details of the ticket bound to the clicked row. A null row, or a row whose
	/// DataContext is not a ticket, clears any open details instead. The detail model is built
	/// before SelectedTicket is set.
	/// </summary>
	private void OnDetailsClickCommand(GridViewRow? gridViewRow)
	{
		Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket parkingBaseTicket = gridViewRow?.DataContext as Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket;
		if (parkingBaseTicket != null)
		{
			SelectedTicketVM = ParkingBaseHelper.ToTicketDetailsViewModel(parkingBaseTicket);
			SelectedTicket = parkingBaseTicket;
			_analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ShowTicket, new
			{
				ActionName = CommandDisplayName,
				TicketId = parkingBaseTicket.TicketId
			}, AnalyticsEventType.RevenueControlActionExecuted);
		}
		else

		{
			SelectedTicketVM = null;
			SelectedTicket = null;
		}
		OnPropertyChanged("SelectedTicketVM");
		OnPropertyChanged("IsGridResultVisible");
	}

	/// <summary>
	/// Sends the row's ticket id to the vendor as a SendToKiosk command. A row without a ticket
	/// does nothing and records no analytics.
	/// </summary>
	private async Task OnSetPriceClickCommand(GridViewRow? gridViewRow)
	{
		Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket parkingBaseTicket = gridViewRow?.DataContext as Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket;
		if (parkingBaseTicket == null)
		{
			return;
		}
		ParkingBaseExecuteActionResponse response = await ExecuteCommand<ExecuteActionRequest, ParkingBaseExecuteActionResponse>(new ParkingBaseExecuteActionCommandParams
		{
			Command = ParkingBaseCommand.SendToKiosk,
			Parameters = new Dictionary<string, string> { 
			{
				"TicketId",
				parkingBaseTicket.TicketId.ToString()
			} }
		});
		// Example: content "TRUE" counts as success. Content "false", empty content, Success false
		// or a null response all show the error, with an empty message when the response is null.
		if (response?.Success == true && !string.IsNullOrEmpty(response.ResponseContent) && response.ResponseContent.Equals("true", StringComparison.InvariantCultureIgnoreCase))
		{
			_wpfNotifications.Success("Set price command executed successfully");
		}
		else
		{
			_wpfNotifications.Error("Set price command failed: " + response?.Message);
		}
		// Tracked whether or not the command succeeded.
		_analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.SetPrice, new
		{
			TicketId = parkingBaseTicket.TicketId
		});
	}

	/// <summary>
	/// Hands the chosen ticket to the autofilling publisher; the other four arguments are passed as
	/// null.
	/// </summary>
	public ICommand AutofillCommand => new ErrorHandlingDelegateCommand<Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket>(delegate(Jalvorix.IxroNor.Agent.Model.ParkingBaseTicket ticket)
	{
		_autofillingDataPublisher.PublishParkingBaseAutofilling(ticket, null, null, null, null);
	});

	/// <summary>
	/// Maps the search form onto the get-tickets parameters. Ticket becomes TicketNumber, and the
	/// other fields keep their names.
	/// </summary>
	public override IRevenueControlCommandParams GetRevenueControlCommandParams()
	{
		return new ParkingBaseGetTicketsCommandParams
		{
			TicketNumber = SearchTicketParams.Ticket,
			Email = SearchTicketParams.Email,
			Name = SearchTicketParams.Name,
			LicensePlate = SearchTicketParams.LicensePlate,
			TicketType = SearchTicketParams.TicketType,
			Phone = SearchTicketParams.Phone
		};
	}
}
