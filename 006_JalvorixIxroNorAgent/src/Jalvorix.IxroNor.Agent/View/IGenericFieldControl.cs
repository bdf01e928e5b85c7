/*
 * Extends a disposable field control with access to its generic field view model.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View;

public interface IGenericFieldControl : IFieldsControl
{
    public IGenericFieldControlViewModel GenericFieldViewModel { get; }
}
