/*
 * Builds call-history grid columns from dynamic fields, saves the current column layout to a file,
 * and returns the defaults as a set.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IBaseCallHistoryGridSettingsService
{
	List<HistoryColumnViewModel> GetAllFields(IReadOnlyCollection<Field> dynamicFields);

	void SaveCurrentSettingsToFile(List<HistoryColumnViewModel> columns);

	HashSet<HistoryColumnViewModel> GetDefaults();
}
