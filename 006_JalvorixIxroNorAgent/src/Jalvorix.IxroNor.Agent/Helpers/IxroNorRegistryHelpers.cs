/*
 * Reads and writes the ServiceUrl value under two registry keys, one per agent, through the
 * inherited Get and Set calls, storing a null assignment as an empty string;
 * DeleteJalvorixRegistry asks DeleteRegistry to remove the Jalvorix subkey under SOFTWARE.
 */
using System;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.Utils.RegistryHelpers;

namespace Jalvorix.IxroNor.Agent.Helpers;

public class IxroNorRegistryHelper(ILogger<IxroNorRegistryHelper> logger) : RegistryHelper(logger)

{
    public string ServiceUrl
    {
        get => Get(IxroNorAgentRegPath, "ServiceUrl");
        set => Set(IxroNorAgentRegPath, "ServiceUrl", value ?? "");
    }

    public string GrmServiceUrl
    {
        get => Get(GrmAgentRegPath, "ServiceUrl");
        set => Set(GrmAgentRegPath, "ServiceUrl", value ?? "");
    }

    private const string GrmAgentRegPath = @"SOFTWARE\Jalvorix\GrmAgent";
    private const string IxroNorAgentRegPath = @"SOFTWARE\Jalvorix\IxroNorAgent";

    public void DeleteJalvorixRegistry()
    {
        DeleteRegistry(@"Software".ToUpper(), "Jalvorix");
    }
}
