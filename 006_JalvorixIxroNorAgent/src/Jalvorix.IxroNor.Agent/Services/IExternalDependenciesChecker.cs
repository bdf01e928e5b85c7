/*
 * A dependency checker with a single Start call; it is disposable, so its owner has to dispose it.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface IExternalDependenciesChecker : IDisposable
{
    void Start();
}
