/*
 * Per-operation access rights for one queue user; Id is read from the lower-case JSON key id.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models
{
    public class QueueAccessRights
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
        public int QueueUserRef { get; set; }
        public string UserName { get; set; }
        public List<UserAccessRights> UserAccessRights { get; set; }
    }
}
