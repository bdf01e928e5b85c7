/*
 * Fetches a live preview image as a byte array for one camera. The camera is identified by the
 * DomainId and CameraId of its setting and fetched through the shared IAxxonClient.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.MultiVideoStream;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream.Axxon;

public class AxxonPreviewProvider : IPreviewProvider
{
    private readonly ILogger<AxxonPreviewProvider> _logger;
    private readonly AxxonVideoStreamSetting _settings;
    private readonly IAxxonClient _axxonClient;

    public AxxonPreviewProvider(ILogger<AxxonPreviewProvider> logger, AxxonVideoStreamSetting settings,
        IAxxonClient axxonClient)
    {
        _logger = logger;
        _settings = settings;
        _axxonClient = axxonClient;
    }

    public VideoStreamSettingBase Setting => _settings;

    public async Task<byte[]> GetPreviewBytesAsync()
    {
        try
        {
            return await _axxonClient.GetLivePreviewAsync(_settings.DomainId, _settings.CameraId);
        }
        catch (Exception e)
        {
            // Any exception from the client is logged and turned into an empty array. Callers
            // never see the exception and must read a zero-length result as "no preview".
            _logger.LogError(e, "Getting Axxon preview failed.");

            return Array.Empty<byte>();
        }
    }
}
