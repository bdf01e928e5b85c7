/*
 * Preview provider for DVR settings. It exposes the setting, and its preview is always an empty
 * byte array, produced without contacting the device.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream.Dvr;

public class DvrPreviewProvider : IPreviewProvider
{
    private readonly ILogger<DvrPreviewProvider> _logger;
    private readonly DvrVideoStreamSetting _settings;

    public DvrPreviewProvider(ILogger<DvrPreviewProvider> logger, DvrVideoStreamSetting settings)
    {
        _logger = logger;
        _settings = settings;
    }

    public VideoStreamSettingBase Setting => _settings;

    public async Task<byte[]> GetPreviewBytesAsync()
    {
        return await Task.FromResult(Array.Empty<byte>());
    }
}
