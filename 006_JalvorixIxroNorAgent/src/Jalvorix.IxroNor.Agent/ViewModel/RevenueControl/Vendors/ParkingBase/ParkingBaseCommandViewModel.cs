/*
 * Pairs a display name and a click command with the vendor action they stand for;
 * ParkingBaseActionViewModel builds one per loaded action, and its properties are set only in the
 * constructor.
 */
using System;
using System.Windows.Input;

using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.ParkingBase
{
    public class ParkingBaseCommandViewModel
    {
        public string Name { get; private set; }
        public ICommand Action { get; private set; }
        public ParkingBaseSpecificAction ParkingBaseSpecificAction { get; private set; }

        public ParkingBaseCommandViewModel(string name, ICommand action, ParkingBaseSpecificAction parkingBaseSpecificAction)
        {
            Name = name;
            Action = action;
            ParkingBaseSpecificAction = parkingBaseSpecificAction;
        }
    }
}
