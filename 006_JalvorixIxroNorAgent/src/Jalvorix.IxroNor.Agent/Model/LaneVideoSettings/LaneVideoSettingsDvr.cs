/*
 * Lane video settings for a DVR source, which selects the stream by channel.
 */
namespace Jalvorix.IxroNor.Agent.Model.LaneVideoSettings
{
    public class LaneVideoSettingsDvr : LaneVideoSettingsBase
    {
        public override int StreamSource => (int)StreamSourceType.Dvr;
        public string DVR_Channel { get; set; }
    }
}
