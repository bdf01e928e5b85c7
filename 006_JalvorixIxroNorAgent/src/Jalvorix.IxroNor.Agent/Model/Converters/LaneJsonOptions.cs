/*
 * Holds one shared JsonSerializerOptions that matches property names case-insensitively and routes
 * lists of lane video settings through LaneVideoSettingsConverter.
 */
using System.Text.Json;

namespace Jalvorix.IxroNor.Agent.Model.Converters
{
    public static class LaneJsonOptions
    {
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Converters = { new LaneVideoSettingsConverter() },
            PropertyNameCaseInsensitive = true
        };
    }
}
