/*
 * Holds one entry of the action list: its label, the command run on click, and the action it was
 * built from, all fixed by the primary constructor.
 */
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ResolveParking;

public class ResolveParkingCommandViewModel(string name, ICommand action, ResolveParkingSpecificAction resolveParkingSpecificAction)
{
    public string Name { get; private set; } = name;
    public ICommand Action { get; private set; } = action;
    public ResolveParkingSpecificAction ResolveParkingSpecificAction { get; private set; } = resolveParkingSpecificAction;
}
