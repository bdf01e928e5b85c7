/*
 * Describes one dynamic form field: its names, declared type and length, module, static and
 * required flags, tab order, current value, owning rule set and an autofill mapping string.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model
{
    [DebuggerDisplay("{FieldName} ({DisplayName}), Req: {IsRequired}, Stat: {IsStatic}, Type: {FieldType}")]
    public class Field : EntityBase
    {
        #region Properties
        public string FieldName { get; set; }
        public string DisplayName { get; set; }
        public string FieldType { get; set; }
        public int Length { get; set; }
        public string Module { get; set; }
        public bool IsStatic { get; set; }
        public bool IsRequired { get; set; }
        public int? TabIndex { get; set; }
        public object? Value { get; set; }

        [JsonPropertyName("fkRuleSet")]
        public long RuleSetId { get; set; }
        public string? AutofillMapping { get; set; }

        [JsonIgnore]
        public Type Type
        {
            get
            {
                // FieldType is matched lowercased, so "DateTime" and "datetime" both give
                // DateTime?. Number, date and bool fields map to nullable types so an empty field
                // can hold null, while lookup, dropdown, any unknown name and a null FieldType
                // (caught by _) all give string.
                return FieldType?.ToLower() switch
                {
                    "string" => typeof(string),
                    "decimal" => typeof(decimal?),
                    "datetime" => typeof(DateTime?),
                    "bool" => typeof(bool?),
                    "int" => typeof(int?),
                    "lookup" => typeof(string),
                    "dropdown" => typeof(string),
                    _ => typeof(string),
                };
            }
        }
        #endregion
    }
}
