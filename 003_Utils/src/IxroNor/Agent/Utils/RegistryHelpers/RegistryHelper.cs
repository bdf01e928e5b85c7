/*
 * Gives derived classes string get, set and subtree-delete operations under HKEY_CURRENT_USER.
 * Each operation logs its result and turns any exception into a log entry: null for Get, nothing
 * for the others.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Jalvorix.IxroNor.Agent.Utils.RegistryHelpers;

public abstract class RegistryHelper
{
    private readonly ILogger<RegistryHelper> _logger;

    protected RegistryHelper(ILogger<RegistryHelper> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Returns null when the key or the value is missing, or when reading throws. The value read is
    /// written to the information log.
    /// </summary>
    protected string Get(string path, string key)
    {
        try
        {
            using var regKey = Registry.CurrentUser.OpenSubKey(path);
            var result = regKey?.GetValue(key)?.ToString();
            _logger.LogInformation("Get {Path}{Key} result: {Value}", path, key, result);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to get {Key} from {Path}", key, path);
            return null;
        }
    }

    protected void Set(string path, string key, string value)
    {
        try
        {
            // Opens the key for writing and creates the whole path when it does not exist. The
            // value is always stored as a string value.
            using var regKey = Registry.CurrentUser.OpenSubKey(path, true) ?? Registry.CurrentUser.CreateSubKey(path, true);
            regKey?.SetValue(key, value, RegistryValueKind.String);
            _logger.LogInformation("{Path}{Key} updated with {Value}", path, key, value);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to set {Value} to {Key} in {Path}", value, key, path);
        }
    }

    /// <summary>
    /// When the parent path is missing, nothing is deleted and no exception is raised. A missing
    /// subKey makes DeleteSubKeyTree throw, and that exception is logged.
    /// </summary>
    protected void DeleteRegistry(string path, string subKey)
    {
        try
        {
            using var regKey = Registry.CurrentUser.OpenSubKey(path, true);
            regKey?.DeleteSubKeyTree(subKey);
            _logger.LogInformation("{SubKey} deleted from {Path}", subKey, path);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to delete {SubKey} from {Path}", subKey, path);
        }
    }
}
