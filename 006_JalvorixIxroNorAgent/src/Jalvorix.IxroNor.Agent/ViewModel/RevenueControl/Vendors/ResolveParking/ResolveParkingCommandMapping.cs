/*
 * Maps three parking commands to their on-screen labels; both action view models fall back to the
 * enum name for any command not in this table.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ResolveParking;

internal static class ResolveParkingCommandMapping
{
    internal static Dictionary<ResolveParkingCommand, string> ActionToDisplayName = new Dictionary<ResolveParkingCommand, string>
    {
        [ResolveParkingCommand.Vend] = "Vend Gate",
        [ResolveParkingCommand.OpenGate] = "Keep Open",
        [ResolveParkingCommand.GateStatus] = "Gate Status",
    };
}
