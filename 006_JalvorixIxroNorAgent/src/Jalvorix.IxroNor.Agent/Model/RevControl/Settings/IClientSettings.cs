/*
 * Shared client settings: a Debug flag kept out of data-contract serialization by
 * IgnoreDataMember, and a lane code validated to at most 255 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.RevControl.Settings;

public interface IClientSettings
{
	[IgnoreDataMember]
	bool Debug { get; set; }

	[StringLength(255)]
	string FacilityLaneCode { get; set; }
}
