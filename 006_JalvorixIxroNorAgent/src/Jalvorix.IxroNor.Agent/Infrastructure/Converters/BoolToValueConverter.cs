/*
 * A closed string version of the generic BoolToValueConverter, so it can be declared in XAML
 * without a type argument.
 */
namespace Jalvorix.IxroNor.Agent.Infrastructure.Converters;

public class BoolToValueConverter : BoolToValueConverter<string>
{
}
