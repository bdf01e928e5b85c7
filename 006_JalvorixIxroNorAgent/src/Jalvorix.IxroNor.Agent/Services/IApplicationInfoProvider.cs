/*
 * Exposes application, machine, Windows user and server URL details through read-only properties.
 * Only AgentSip and CallCenterType are settable. InitializeAsync and UpdateCallCenterTypeAsync are
 * its asynchronous operations, the second targeting the call center type.
 */
using Jalvorix.IxroNor.Common.Models;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IApplicationInfoProvider
{
    string AppName { get; }

    string Domain { get; }

    Uri IxroNorUrl { get; }

    string Version { get; }

    string Architecture { get; }

    string OsVersion { get; }

    string MachineName { get; }

    string WindowsUserName { get; }

    string WindowsUserDomain { get; }

    string AgentSip { get; set; }

    string DeploymentKey { get; }

    CCType CallCenterType { get; set; }

    Task InitializeAsync();

    Task UpdateCallCenterTypeAsync();
}
