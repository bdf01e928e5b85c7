/*
 * Squirrel-based updates: CheckForUpdatesAsync returns an UpdateInfo that StartUpdateAsync takes;
 * Progress receives int values.
 */
using Squirrel;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IUpdateService
{
    Action<int> Progress { get; set; }

    void Start();

    Task StartUpdateAsync(UpdateInfo updateInfo);

    Task<UpdateInfo> CheckForUpdatesAsync();

    void Destroy();

    event Action OnUpdateInstall;
}
