/*
 * Lane video settings for an RTSP source, with an address, credentials and an optional transport
 * code.
 */
using AutoMapper.Configuration.Annotations;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalvorix.IxroNor.Agent.Model.LaneVideoSettings
{
    public class LaneVideoSettingsRtsp : LaneVideoSettingsBase
    {
        public override int StreamSource => (int)StreamSourceType.Rtsp;
        public string RtspAddress { get; set; }
        public string RtspUsername { get; set; }
        public string RtspPassword { get; set; }
        public Int32? RtspTransport { get; set; }

        /// <summary>
        /// Casts the stored code: null stays null, and any int converts even if no enum member
        /// matches it.
        /// </summary>
        [NotMapped]
        [Ignore]
        public RtspTransport? RtspTransportEnum => (RtspTransport?)RtspTransport;
    }
}
