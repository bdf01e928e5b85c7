/*
 * Video settings for a lane whose stream comes from Axxon, addressed by a camera id.
 */
namespace Jalvorix.IxroNor.Agent.Model.LaneVideoSettings
{
    public class LaneVideoSettingsAxxon : LaneVideoSettingsBase
    {
        public override int StreamSource => (int)StreamSourceType.Axxon;
        public string CameraId { get; set; }
    }
}
