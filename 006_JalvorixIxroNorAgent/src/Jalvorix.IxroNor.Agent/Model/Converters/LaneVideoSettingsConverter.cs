/*
 * Reads a JSON array of lane video settings into a list whose items take a concrete type chosen by
 * each element's numeric StreamSource, and writes such a list back as an array. Read buffers the
 * whole array in a JsonDocument, then deserializes each element's raw text again with the caller's
 * options. Write serializes each item under its runtime type.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Agent.Model.LaneVideoSettings;

namespace Jalvorix.IxroNor.Agent.Model.Converters
{
    public class LaneVideoSettingsConverter : JsonConverter<List<LaneVideoSettingsBase>>
    {
        public override List<LaneVideoSettingsBase> Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            List<LaneVideoSettingsBase> singles = new List<LaneVideoSettingsBase>();

            using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
            {
                // EnumerateArray throws if the value is not a JSON array, so an object or a JSON
                // null at this position fails the read.
                foreach (JsonElement element in doc.RootElement.EnumerateArray())
                {
                    // TryGetProperty matches the name by exact case, unlike the case-insensitive
                    // options, and elements without StreamSource are skipped, so the list can be
                    // shorter than the input array.
                    if (element.TryGetProperty("StreamSource", out JsonElement streamSourceProp))
                    {
                        // GetInt32 requires a JSON number; a number outside the three named
                        // members, for example 7, falls through to the base-type branch.
                        StreamSourceType sourceType = (StreamSourceType)streamSourceProp.GetInt32();

                        LaneVideoSettingsBase item = sourceType switch
                        {
                            StreamSourceType.Dvr => JsonSerializer.Deserialize<LaneVideoSettingsDvr>(element.GetRawText(), options),
                            StreamSourceType.Rtsp => JsonSerializer.Deserialize<LaneVideoSettingsRtsp>(element.GetRawText(), options),
                            StreamSourceType.Axxon => JsonSerializer.Deserialize<LaneVideoSettingsAxxon>(element.GetRawText(), options),
                            _ => JsonSerializer.Deserialize<LaneVideoSettingsBase>(element.GetRawText(), options)
                        };

                        if (item != null)
                        {
                            singles.Add(item);
                        }
                    }
                }
            }

            return singles;
        }
        
        public override void Write(
            Utf8JsonWriter writer,
            List<LaneVideoSettingsBase> value,
            JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (LaneVideoSettingsBase item in value)
            {
                // Passing the runtime type instead of the list's element type keeps each
                // subclass's own properties in the output; a null item throws here.
                JsonSerializer.Serialize(writer, item, item.GetType(), options);
            }
            writer.WriteEndArray();
        }
    }
}
