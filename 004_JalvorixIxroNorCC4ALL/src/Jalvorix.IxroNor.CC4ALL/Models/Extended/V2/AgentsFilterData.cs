/*
 * Groups agent search criteria: a search text, three nullable flags that can stay unset as null,
 * and collections of presences, desires and queue ids.
 */
using System;
using System.Collections.Generic;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public class AgentsFilterData
    {
        public string SearchText { get; set; }

        public bool? IsOnline { get; set; }

        public bool? HasClient { get; set; }

        public bool? IsJoined { get; set; }

        public IEnumerable<string> Presences { get; set; }

        public IEnumerable<Desire> Desire { get; set; }

        public IEnumerable<Guid> QueueIds { get; set; }
    }
}
