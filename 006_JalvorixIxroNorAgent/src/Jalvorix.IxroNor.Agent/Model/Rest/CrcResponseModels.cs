/*
 * Response shapes for the call-center REST API. Several list responses are closed
 * CollectionResponse types with no members of their own, while the others extend Response with
 * payload fields.
 */
using System;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Common.Models;
using Jalvorix.IxroNor.MultiVideoStream.WebRtc;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class GetRuleSetsResponse : CollectionResponse<RuleSet>
    { }

    public class GetProblemsRequest : CollectionRequest
    { }

    public class GetProblemsResponse : CollectionResponse<Problem>
    {
    }

    public class GetIssuesResponse : CollectionResponse<Issue>
    {
    }

    public class GetLotIssuesResponse : CollectionResponse<LotIssue>
    {
    }

    public class GetFieldsResponse : CollectionResponse<Field>
    {
    }

    public class GetPowerAutomateIntegrationsResponse : CollectionResponse<PowerAutomateIntegration>
    { }

    public class SearchPowerAutomateIntegrationResponse: Response
    {
        public PowerAutomateSearchResult SearchResult { get; set; }
    }

    /// <summary>
    /// Holds the sort field and direction as plain strings, and nothing here checks their values.
    /// </summary>
    public class SortingInfo
    {
        public string Field { get; set; }
        public string Dir { get; set; }
    }

    public class TestConnectionResponse : Response
    {
        public DateTimeOffset LastCallApiDateTime { get; set; }

        /// <summary>
        /// Written and read as the enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CCType CallCenterType { get; set; }
    }

    /// <summary>
    /// WebRTC settings returned by the server: the enable flag, a relay-transport choice, TURN and
    /// STUN server settings, a stream direction code and two extra STUN servers given as strings.
    /// </summary>
    public class WebRtcSettingsResponse : Response
    {
        public bool Enabled { get; set; }
        public bool UseRelayTransport { get; set; }
        public IceServerSettings TurnServer { get; set; }
        public IceServerSettings StunServer { get; set; }
        public int VideoStreamDirection { get; set; }
        public string FirstExternalStunServer { get; set; }
        public string SecondExternalStunServer { get; set; }
    }
}
