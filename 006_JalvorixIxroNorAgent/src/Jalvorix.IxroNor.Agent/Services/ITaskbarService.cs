/*
 * Taskbar integration with a single Start call and no teardown.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface ITaskbarService
{
    void Start();
}
