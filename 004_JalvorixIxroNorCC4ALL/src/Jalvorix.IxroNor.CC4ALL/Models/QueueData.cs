/*
 * Describes one queue as seen for a user: identity, membership and attachment flags, channel
 * flags, access rights, score, priority and endpoint ids. Id comes from the lower-case JSON key id
 * and is a separate value from QueueRef.
 */
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models
{
    [LogFilterEnabled]
    public class QueueData
    {
        [JsonPropertyName("id")]
        [LogAttribute]
        public int Id { get; set; }
        public int QueueRef { get; set; }

        [LogAttribute]
        public string QueueName { get; set; }
        public int UserRef { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// A byte, so values range from 0 to 255.
        /// </summary>
        public byte Desire { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsNew { get; set; }
        public string Skills { get; set; }
        public bool IsMember { get; set; }
        public bool IsAttached { get; set; }
        public bool IsChatQueue { get; set; }
        public bool IsMailQueue { get; set; }
        public bool IsSocialMediaQueue { get; set; }
        public QueueAccessRights AccessRights { get; set; }
        public bool IsOperator { get; set; }
        public bool IsAgent { get; set; }
        public double Score { get; set; }
        /// <summary>
        /// Kept as a string, so readers must parse it themselves.
        /// </summary>
        public string RingingTimeout { get; set; }
        /// <summary>
        /// Null means no priority was supplied.
        /// </summary>
        public int? Priority { get; set; }
        public List<int> EndpointList { get; set; }
        public bool AllowSecureMute { get; set; }
    }
}
