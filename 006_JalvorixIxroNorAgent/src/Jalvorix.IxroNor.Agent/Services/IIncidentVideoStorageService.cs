/*
 * Lists stored incident video files as strings and clears them.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface IIncidentVideoStorageService
{
    void ClearIncidentVideos();

    IEnumerable<string> ListIncidentVideoFiles();
}
