/*
 * Per-customer on/off switches for optional features and integrations, such as SMS, the voice bot
 * and video recording saving; any switch not set from data stays false.
 */
namespace Jalvorix.IxroNor.Agent.Model
{
    public class CustomerConfig
    {
        public bool VideoRecordingSaving { get; set; }
        public bool VoicePlatformEnabled { get; set; }
        public bool VoiceBotEnabled { get; set; }
        public bool EVChargersEnabled { get; set; }
        public bool PowerAutomateEnabled { get; set; }
        public bool MitteEnabled { get; set; }
        public bool ParkingBaseEnabled { get; set; }
        public bool SmsEnabled { get; set; }
        public bool OcraEnabled { get; set; }
        public bool AxxonEnabled { get; set; }
    }
}
