/*
 * Datapark command parameters: one asks for the devices of a given entity type and id, the other
 * runs an action by id with a list of property values.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Agent.Model.Dataparks;

namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class DataparkGetDevicesCommandParams : BaseRevenueControlCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(DataparkGetDevicesCommandParams);

        /// <summary>
        /// Both fields are value types, so an unset request sends the enum's default and 0.
        /// </summary>
        public DataparkEntityType EntityType { get; set; }
        public long EntityId { get; set; }
    }

    public class DataparkExecuteActionCommandParams : BaseRevenueControlCommandParams
    {
        [JsonIgnore]
        public override string TypeName => nameof(DataparkExecuteActionCommandParams);
        public long ActionId { get; set; }
        public List<DataparkValue> PropertyValues { get; set; }
    }
}
