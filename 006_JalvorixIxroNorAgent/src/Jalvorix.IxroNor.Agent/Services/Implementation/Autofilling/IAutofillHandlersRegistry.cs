/*
 * Looks up an autofill handler by name; the nullable return allows for no match.
 */
namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling;

public interface IAutofillHandlersRegistry
{
    public IAutofillDataHandler? GetHandler(string name);
}
