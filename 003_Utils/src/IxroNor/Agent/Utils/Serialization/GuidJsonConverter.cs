/*
 * Reads and writes Guid values as JSON strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Utils.Serialization;

public class GuidJsonConverter : JsonConverter<Guid>
{
    public override Guid Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Guid.Parse accepts any of its standard text formats. A null token or non-GUID text makes
        // it throw.
        return Guid.Parse(reader.GetString());
    }

    public override void Write(Utf8JsonWriter writer, Guid value, JsonSerializerOptions options)
    {
        // Written in the default lowercase, hyphenated form.
        writer.WriteStringValue(value.ToString());
    }
}
