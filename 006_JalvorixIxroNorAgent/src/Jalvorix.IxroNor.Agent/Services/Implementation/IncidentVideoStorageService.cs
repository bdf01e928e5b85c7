/*
 * Deletes incident recordings kept as .mp4 files in the process's current working directory,
 * logging each deletion as a warning. Only the top level of that directory is searched, so which
 * files are found depends on the working directory at call time.
 */
using Microsoft.Extensions.Logging;
using System.IO;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class IncidentVideoStorageService : IIncidentVideoStorageService
{
    private readonly ILogger<IncidentVideoStorageService> _logger;
    public IncidentVideoStorageService(ILogger<IncidentVideoStorageService> logger)
    {
        _logger = logger;
    }

    public void ClearIncidentVideos()
    {
        var mp4Files = ListIncidentVideoFiles();

       
        foreach (var file in mp4Files)
        {
            _logger.LogWarning("Deleting incident video file {FilePath}", file);
            File.Delete(file);
        }
    }

    public IEnumerable<string> ListIncidentVideoFiles()
    {
        var currentDirectory = Directory.GetCurrentDirectory();
        var mp4Files = Directory.GetFiles(currentDirectory, "*.mp4");
        return mp4Files;
    }
}
