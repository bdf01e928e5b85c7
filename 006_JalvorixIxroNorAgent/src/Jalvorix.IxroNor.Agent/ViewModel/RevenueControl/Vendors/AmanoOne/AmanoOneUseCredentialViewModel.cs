/*
 * Adds a credential-use step to the ticket search screen. ApplyCommand searches tickets and maps
 * each hit to a result row, choosing the ID and status to show. UseCredentailCommand takes the row
 * clicked in the grid and sends a UseCredential action with that row's ID for the lane's device.
 * On success it closes the screen through BackCommandAction.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Services.Implementation;
using Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne
{
    internal class AmanoOneUseCredentialViewModel: AmanoOneShowTicketInfoViewModel
    {
        public AmanoOneUseCredentialViewModel(IRevenueControlClient revenueControlClient, 
            RevenueControlSettings revenueControlSettings, 
            RevenueAnalyticsTracker analyticsTracker, 
            IWpfNotificationsService wpfNotifications, 
            IAutofillingDataPublisher autofillingDataPublisher, 
            Lane lane, ILogger logger) 
            : base(revenueControlClient, revenueControlSettings, analyticsTracker, wpfNotifications, autofillingDataPublisher, lane, logger)
        {
        }

        public ICommand UseCredentailCommand => 
            new DelegateCommand<Telerik.Windows.Controls.GridView.GridViewRow>(async (p) => await OnUseCredentailCommand(p));

        private async Task OnUseCredentailCommand(Telerik.Windows.Controls.GridView.GridViewRow gridViewRow)
        {
            // The row's DataContext must be a result row with an ID. Otherwise the click does
            // nothing.
            var tiketInfo = (gridViewRow as FrameworkElement)?.DataContext as TicketResultItemViewModel;

            if (tiketInfo == null || tiketInfo.ID == null)
                return;

            var isSuccess = false;
            try
            {
                // Sets IsLoading by hand because this command is not wrapped by
                // ApplyCommandWithLoading.
                Application.Current.Dispatcher.Invoke(() => IsLoading = true);

                var commandParams = new AmanoOneExecuteActionCommandParams()
                {
                    DeviceID = _lane.FacilityLaneCode,
                    Command = AmanoOneCommand.UseCredential,
                    Parameters = new()
                    {
                        ["Credential"] = tiketInfo.ID,
                    }
                };

                // The positional true turns on the success notification.
                var response = await ExecuteCommand<ExecuteActionRequest, AmanoOneExecuteActionResponse>(commandParams, true, "Use Credential");
                // Success needs both a successful flag and non-empty response content.
                if (response != null && response.Success)
                {
                    if (!string.IsNullOrEmpty(response.ResponseContent))
                    {
                        isSuccess = true;
                    }
                }

                // Recorded for failed attempts too, as long as the request itself did not throw.
                _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ExActionUseCredential, new
                {
                    CommandDisplayName = CommandDisplayName,
                    Parameters = commandParams.Parameters
                }, AnalyticsEventType.RevenueControlActionExecuted);
            }
            finally
            {
                // Clears loading and, only after success, invokes the back action, both on the UI
                // thread. A failure keeps the user on the results.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsLoading = false;
                    if (isSuccess)
                    {
                        BackCommandAction?.Invoke();
                    }
                });
            }
        }

        public override string CommandDisplayName => "Search Entry Ticket ID";

        /// <summary>
        /// The search itself shows no success notification, because the result grid is the
        /// feedback.
        /// </summary>
        public override ICommand ApplyCommand =>
           ApplyCommandWithLoading(async () =>
           {
               var response = await ExecuteCommand<ShowTicketInfoRequest, AmanoOneSearchTicketResponse>(showSuccessNotification: false);
               if (response?.Success == true)
               {
                   // Access-holder entries show AccessHolderId and all other entries show
                   // Credential. The Type comparison ignores case, so "accessholder" also matches.
                   // Status prefers IOStatus and falls back to Status when IOStatus is empty.
                   SearchResults = response.Collection?.Select(item => new TicketResultItemViewModel()
                   {
                       Type = item.Type,
                       ID = item.Type.Equals("AccessHolder", StringComparison.InvariantCultureIgnoreCase) ? item.AccessHolderId : item.Credential,
                       Status = string.IsNullOrEmpty(item.IOStatus) ? item.Status : item.IOStatus,
                       FirstName = item.FirstName,
                       LastName = item.LastName,
                       EntryTime = AmanoOneTimeToDisplayToString(item.EntryTime),
                       LastActivity = AmanoOneTimeToDisplayToString(item.LastActivity),
                       PaidTime = AmanoOneTimeToDisplayToString(item.PaidTime),
                       Credential = item.Credential,
                   }).ToList();

                   // When any row is found, the grid is shown and the search entry and not-found
                   // message are hidden. With no rows it is the reverse.
                   var isAnyFound = SearchResults?.Any() == true;
                   IsSearchEnter = !isAnyFound;
                   IsTicketsNotFoundVisible = !isAnyFound;
                   IsSearchResultsGridVisible = isAnyFound;
               }
               // Recorded with the entered Value whether or not the search succeeded.
               _analyticsTracker.TrackActionExecuted(RevenueAnalyticsTracker.Form.ShowTicket, new { TicketNumber = Value });
           }, CommandDisplayName);
    }
}
