using Jalvorix.IxroNor.Agent.Softphone.Messages;
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.Softphone;

/// <summary>
/// The softphone window's view-model: the page it shows and where the page's call states go.
/// </summary>
public class SoftphoneViewModel : ViewModelBase
{
    private readonly ISoftphoneService _softphoneService;
    private string? _source;

    public SoftphoneViewModel(ISoftphoneService softphoneService)
    {
        _softphoneService = softphoneService;
    }

    public string? Source
    {
        get => _source;
        set => SetProperty(ref _source, value);
    }

    public void OnStateChanged(SoftphoneStateChangedMessage message)
    {
        _softphoneService.ProcessCall(message);
    }
}
