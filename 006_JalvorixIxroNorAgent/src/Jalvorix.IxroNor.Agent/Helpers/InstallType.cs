/*
 * Enumerates install kinds: four named runtimes followed by NotInstalled, with values numbered
 * from zero in declaration order.
 */
namespace Jalvorix.IxroNor.Agent.Helpers;

internal enum InstallType
{
    WebView2,
    EdgeChromiumBeta,
    EdgeChromiumCanary,
    EdgeChromiumDev,
    NotInstalled
}
