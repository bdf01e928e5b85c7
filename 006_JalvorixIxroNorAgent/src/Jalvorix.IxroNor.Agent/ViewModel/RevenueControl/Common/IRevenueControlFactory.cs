/*
 * Builds a revenue control view model for a given manufacturer from a client, settings, lot, lane
 * and the location's time zone offset.
 */
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

public interface IRevenueControlFactory
{
    IRevenueControlModel CreateViewModel(Model.RevenueControl manufacturer,
        IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings,
        Lot lot, Lane lane, int locationTimeZoneOffset);
}
