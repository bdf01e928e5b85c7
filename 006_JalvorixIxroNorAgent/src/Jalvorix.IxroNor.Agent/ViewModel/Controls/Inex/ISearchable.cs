/*
 * Exposes one settable SearchText string, the only member of this contract.
 */
namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Inex;

public interface ISearchable
{
    string SearchText { get; set; }
}
