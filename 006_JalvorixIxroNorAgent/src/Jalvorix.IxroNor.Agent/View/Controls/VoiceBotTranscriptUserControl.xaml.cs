/*
 * Binds the transcript XAML to the injected view model. The data context is set after
 * InitializeComponent, so bindings first resolve with no context and then update.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.UserControls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
///     Interaction logic for VoiceBotTranscriptUserControl.xaml
/// </summary>
public partial class VoiceBotTranscriptUserControl : UserControl
{
    /// <inheritdoc />
    public VoiceBotTranscriptUserControl(VoiceBotTranscriptUserControlViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = _viewModel;
    }

    private readonly VoiceBotTranscriptUserControlViewModel _viewModel;
}
