/*
 * Setting subtype adding the domain and camera identifiers used to fetch previews.
 */
namespace Jalvorix.IxroNor.MultiVideoStream.Axxon;

public class AxxonVideoStreamSetting : VideoStreamSettingBase
{
    public int DomainId { get; set; }
    public string CameraId { get; set; }
}
