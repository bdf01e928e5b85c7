/*
 * Base settings shared by every stream type; each property may be unset.
 */
namespace Jalvorix.IxroNor.MultiVideoStream;

public abstract class VideoStreamSettingBase
{
    public bool? IsPrimary { get; set; }

    public string? LotName { get; set; }

    public string? LaneName { get; set; }
}
