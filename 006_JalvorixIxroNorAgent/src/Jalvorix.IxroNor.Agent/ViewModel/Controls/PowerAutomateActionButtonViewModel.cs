/*
 * Backs one button per integration. Its title is copied from the integration's name when it is
 * built, and its command passes that integration to the callback given by its creator. The command
 * does nothing when the callback is null.
 */
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

class PowerAutomateActionButtonViewModel : ViewModelBase
{
    private readonly PowerAutomateIntegration _powerAutomateIntegration;
    private readonly Action<PowerAutomateIntegration> _openSearchComandAction;

    public PowerAutomateActionButtonViewModel(PowerAutomateIntegration powerAutomateIntegration, Action<PowerAutomateIntegration> openSearchComandAction)
    {
        _powerAutomateIntegration = powerAutomateIntegration;
        _openSearchComandAction = openSearchComandAction;
        Title = _powerAutomateIntegration.Name;
    }

    private string _title;
    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public System.Windows.Input.ICommand OpenSearchCommand => new ErrorHandlingDelegateCommand(() =>
    {
        _openSearchComandAction?.Invoke(_powerAutomateIntegration);
    });
}
