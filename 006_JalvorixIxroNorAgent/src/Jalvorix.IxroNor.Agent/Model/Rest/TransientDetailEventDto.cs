/*
 * Details paired with their event history; Events starts as an empty list and is never null unless
 * replaced.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class DetailsWithHistoryDto
    {
        public TransientDetailDto Details { get; set; }
        public List<TransientDetailEventDto> Events { get; set; } = new List<TransientDetailEventDto>();
    }
}
