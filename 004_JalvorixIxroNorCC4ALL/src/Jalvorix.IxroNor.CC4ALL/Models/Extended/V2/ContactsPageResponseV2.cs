using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public class ContactsPageResponseV2
    {
        [JsonPropertyName("totalCount")]
        public int TotalCount { get; set; }

        [JsonPropertyName("items")]
        public List<CC4AllExtendedContact> Items { get; set; }
    }
}
