namespace Jalvorix.IxroNor.MultiVideoStream.Axxon;

/// <summary>
/// Axxon video of a lot's cameras, served by the IxroNor back-end.
/// </summary>
public interface IAxxonClient
{
    Task<byte[]?> GetLivePreviewAsync(int domainId, string cameraId);

    Task<string> GetLiveFeedUrlAsync(int domainId, string cameraId);

    Task<string> GetArchiveFeedUrlAsync(int domainId, string cameraId, DateTime startDate, short speed);
}
