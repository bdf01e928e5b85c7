/*
 * Lets a view model supply the parameters for a revenue control command.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

public interface IRevenueControlActionViewModel
{
    public IRevenueControlCommandParams GetRevenueControlCommandParams();
}
