/*
 * Deletes a directory tree and logs the outcome; it never throws, and any error is logged instead.
 */
using Microsoft.Extensions.Logging;

namespace Jalvorix.IxroNor.Agent.Utils.DirectoryHelpers;

public class DirectoryHelper
{
    private readonly ILogger<DirectoryHelper> _logger;

    public DirectoryHelper(ILogger<DirectoryHelper> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Deletes files first, then recurses into each subdirectory, then removes the now-empty
    /// folder. A failure inside a recursive call is logged there and does not stop the parent, so
    /// the parent's final Directory.Delete may then fail and be logged too, leaving a partly
    /// deleted tree.
    /// </summary>
    public void DeleteDirectory(string directory)
    {
        try
        {
            _logger.LogInformation("Deleting directory {Directory} ..", directory);
            var files = Directory.GetFiles(directory);
            var dirs = Directory.GetDirectories(directory);

            //To delete read only files, first make them not read only 
            foreach (var file in files)
            {
                // Directory deletion fails on read-only files, so clearing the attributes first
                // lets both File.Delete and the recursive delete proceed.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (var dir in dirs)
            {
                DeleteDirectory(dir);
            }

            // The recursive flag also removes anything created after the listing above.
            Directory.Delete(directory, true);

            _logger.LogInformation("Directory {Directory} deleted", directory);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Couldn't delete directory {Directory}", directory);
        }
    }
}
