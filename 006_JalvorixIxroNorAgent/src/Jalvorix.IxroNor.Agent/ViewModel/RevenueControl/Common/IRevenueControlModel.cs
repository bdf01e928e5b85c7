/*
 * Exposes eight settable flags that enable revenue control actions, from showing ticket info to
 * executing an action, plus a read-only vendor icon image.
 */
using System.Windows.Media.Imaging;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;
public interface IRevenueControlModel
{
    public bool IsShowTicketInfoEnabled { get; set; }
    public bool IsValidateTicketEnabled { get; set; }
    public bool IsSetPriceEnabled { get; set; }
    public bool IsCloseGateEnabled { get; set; }
    public bool IsSetLostTicketEnabled { get; set; }
    public bool IsSwallowTicketEnabled { get; set; }
    public bool IsEjectTicketEnabled { get; set; }
    public bool IsExecuteActionEnabled { get; set; }
    public BitmapImage VendorIcon { get; }
}
