/*
 * Hosts any control inside a view bound to a field view model, and answers validity checks by
 * asking that view model.
 */
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls
{
  /// <summary>
  /// Interaction logic for GenericFieldControl.xaml
  /// </summary>
  public partial class GenericFieldControl : UserControl, IGenericFieldControl
  {
    public IGenericFieldControlViewModel GenericFieldViewModel { get; private set; }

    public GenericFieldControl(Control control, IGenericFieldControlViewModel viewModel)
    {
      GenericFieldViewModel = viewModel;
      DataContext = GenericFieldViewModel;

      InitializeComponent();
      // Panel comes from the XAML, so the hosted control can only be added after
      // InitializeComponent has created it.
      Panel.Items.Add(control);
    }

    public void Dispose()
    {
    }

    public bool IsValid()
    {
      // The result comes only from the view model; the hosted control is never checked.
      return GenericFieldViewModel.IsValid();
    }
  }
}
