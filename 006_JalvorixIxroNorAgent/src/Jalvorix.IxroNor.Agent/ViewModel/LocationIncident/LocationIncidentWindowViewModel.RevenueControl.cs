/*
 * Creates the revenue control view model for the current lot and lane, or sets it to null when
 * either is missing or the lot lacks an enabled, integrated revenue control manufacturer.
 */
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident;

public partial class LocationIncidentWindowViewModel
{
    public IRevenueControlModel RevenueControlViewModel
    {
        get => _revenueControlViewModel;
        set
        {
            _revenueControlViewModel = value;
            // Raises PropertyChanged on every assignment, including null and an unchanged value.
            OnPropertyChanged(nameof(RevenueControlViewModel));
        }
    }

    private void InitRevenueMenu(int callCenterLotTimeOffset)
    {
        if (Lot == null || Lane == null)
        {
            RevenueControlViewModel = null;
            return;
        }
        Lot lot = Lot;
        Model.RevenueControl revenueControl = lot.RevenueControlManufacturer;

        // A null manufacturer also makes IsIntegrated != true, so that case returns null here.
        if (!lot.RevenueControlEnabled || revenueControl?.IsIntegrated != true)
        {
            RevenueControlViewModel = null;
            return;
        }
        if (revenueControl == null)
        {
            throw new Exception("Revenue control manufacturer not found for the lot '" + lot.Number + "'.");
        }
        
        // CallId stays null when there is no call service or no current call.
        RevenueControlSettings currentLot = new()
        {
            LotId = lot.Id,
            LaneId = Lane.Id,
            CallId = _callService?.CurrentCall?.ConversationKey,
        };
        RevenueControlViewModel = _redesignRevenueControlFactory.CreateViewModel(revenueControl, _revenueControlClient, currentLot, Lot, Lane, _selectedLocationOffset);
    }
}
