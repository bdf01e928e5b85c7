using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.Converters;

/// <summary>
/// Accepts arrays that mix ticket objects with tickets encoded as JSON strings. Null entries and
/// entries that fail to parse are dropped, not kept as nulls.
/// </summary>
public class ParkingBaseParksConverter : JsonConverter<List<ParkingBaseTicket?>>
{
    /// <summary>
    /// Tickets are read with these options, not the caller's, so property names match
    /// case-insensitively whatever the outer settings are.
    /// </summary>
    public static JsonSerializerOptions JsonDefaultOptions = new JsonSerializerOptions()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
    public override List<ParkingBaseTicket?>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Expect the JSON value to be an array
        if (reader.TokenType != JsonTokenType.StartArray)
        {
            return null; 
        }
        
        var list = new List<ParkingBaseTicket?>();
        
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndArray)
            {
                return list;
            }

            if (reader.TokenType == JsonTokenType.Null)
            {
                continue; 
            }

            try
            {
                ParkingBaseTicket? ticket = null;

                // CASE 1: The array item is a String (e.g. "{\"key\":...}")
                if (reader.TokenType == JsonTokenType.String)
                {
                    string stringValue = reader.GetString();
                    if (!string.IsNullOrEmpty(stringValue))
                    {
                        // Deserialize manually on the behalf of the string
                        ticket = JsonSerializer.Deserialize<ParkingBaseTicket>(stringValue, JsonDefaultOptions);
                    }
                }
                // CASE 2: The array item is a standard Object (e.g. { "key": ... })
                else if (reader.TokenType == JsonTokenType.StartObject)
                {
                    // Pass the reader directly
                    ticket = JsonSerializer.Deserialize<ParkingBaseTicket>(ref reader, JsonDefaultOptions);
                }
                else
                {
                    // Skip numbers/booleans nested inside an array we expect to hold tickets
                    reader.Skip(); 
                }

                if (ticket != null)
                {
                    list.Add(ticket);
                }
            }
            catch
            {
                // Skip records that cannot be parsed to prevent one bad entry 
                // from failing the entire array block. 
            }
        }

        // Returns whatever was collected if the reader runs out before the closing bracket.
        return list;
    }

    /// <summary>
    /// Entries are always written as objects, so an array of string-encoded tickets does not come
    /// back out in its original form.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, List<ParkingBaseTicket?> value, JsonSerializerOptions options)
    {
        // Default behavior: serialize the list normally
        JsonSerializer.Serialize(writer, value, options);
    }
}
