/*
 * A handler keyed by Type that maps optional data to named autofill values.
 */
namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

public interface IAutofillDataHandler
{
    string Type { get; }

    Dictionary<string, object?> GetValues(object? data);
}
