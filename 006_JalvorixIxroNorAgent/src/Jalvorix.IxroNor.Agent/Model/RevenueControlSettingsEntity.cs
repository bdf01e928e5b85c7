/*
 * Links an entity to a revenue control manufacturer by foreign key, with raw client settings text,
 * a lane code and optional primary and reserve gateway ids.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.Model;

public class RevenueControlSettingsEntity : EntityBase
{
	/// <summary>
	/// IgnoreDataMember keeps Debug out of DataContract-based serialization.
	/// </summary>
	[IgnoreDataMember]
	public bool Debug { get; set; }
	[Description("Manufacturer Foreign key")]
	public long? fkRevenueControlManufacturer { get; set; }

	/// <summary>
	/// The navigation object and fkRevenueControlManufacturer are separate properties, and nothing
	/// here keeps them in sync.
	/// </summary>
	[IgnoreDataMember]
	[Description("Related Manufacturer")]
	public RevenueControl RevenueControlManufacturer { get; set; }

	public string RevenueClientSettings { get; set; }

	/// <summary>
	/// StringLength(255) is only a validation rule: a longer value is caught only when
	/// data-annotation validation runs.
	/// </summary>
	[StringLength(255)]
	public string FacilityLaneCode { get; set; }
	public bool? RevenueControlBehindGateway { get; set; }
	public string RevenueControlGatewayId { get; set; }
	public string RevenueControlReserveGatewayId { get; set; }
}
