/*
 * Reports which WebView2 runtime is available: GetInfo asks CoreWebView2Environment for the
 * browser version string, turning any exception into an empty string, and InstallInfo classifies
 * that string. Channel markers are checked in the order dev, beta, canary, so the first marker
 * found decides; any other non-empty version counts as the stable WebView2 runtime, and an empty
 * one as NotInstalled.
 */
using System;
using Microsoft.Web.WebView2.Core;

namespace Jalvorix.IxroNor.Agent.Helpers;

internal class InstallInfo(string version)
{
    public string Version { get; } = version;

    public InstallType InstallType
    {
        get
        {
            var value = Version.ToLower();
            if (value.Contains("dev"))
                return InstallType.EdgeChromiumDev;
            if (value.Contains("beta"))
                return InstallType.EdgeChromiumBeta;
            if (value.Contains("canary"))
                return InstallType.EdgeChromiumCanary;
            if (!string.IsNullOrEmpty(value))
                return InstallType.WebView2;
            return InstallType.NotInstalled;
        }
    }
}

internal static class WebView2InstallHelper
{
    public static InstallInfo GetInfo()
    {
        return new InstallInfo(GetWebView2Version());
    }

    private static string GetWebView2Version()
    {
        try
        {
            var version = CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);
            return version;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

}
