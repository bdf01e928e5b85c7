/*
 * Holds the customer config; load, start and destroy manage its lifetime.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface ICustomerConfigProvider
{
    CustomerConfig Config { get; }

    Task LoadCustomerConfigAsync();

    Task StartAsync();

    void Destroy();
}
