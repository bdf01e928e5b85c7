/*
 * Backs one Dataparc property picker. Items holds the selectable values, and SelectedItem raises
 * change notification, so the bound selector and DataparcActionViewModel read the same choice.
 */
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Model.Dataparks;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Dataparc;

public class DataparcPropertyViewModel: ViewModelBase
{
    public string? Name { get; set; }
    public List<DataparkValue>? Items { get; set; }
    
    private DataparkValue? _selectedItem;
    public DataparkValue? SelectedItem
    {
        get => _selectedItem;
        set { _selectedItem = value; OnPropertyChanged(); }
    }
}
