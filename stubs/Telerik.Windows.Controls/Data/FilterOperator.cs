// Stand-in for Telerik UI for WPF's Telerik.Windows.Data.FilterOperator (the package is not served here):
// the comparison a column filter applies.
namespace Telerik.Windows.Data;

public enum FilterOperator
{
    IsLessThan,
    IsLessThanOrEqualTo,
    IsEqualTo,
    IsNotEqualTo,
    IsGreaterThanOrEqualTo,
    IsGreaterThan,
    StartsWith,
    EndsWith,
    Contains,
    DoesNotContain,
    IsContainedIn,
    IsNotContainedIn,
    IsNull,
    IsNotNull,
    IsEmpty,
    IsNotEmpty
}
