/*
 * Settings shared by every revenue-control client settings class here, which subclasses extend
 * with fields for their own integration. A debug flag and the integer view of the lane code are
 * excluded from data-contract serialization. The lane code text is limited to 255 characters by
 * validation, and a flag covers gate opening through revenue control.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Jalvorix.IxroNor.Agent.Model.RevControl.Settings;



public class ClientSettingsBase : IClientSettings
{
    /// <summary>
    /// IgnoreDataMember keeps this out of data-contract serialization.
    /// </summary>
    [IgnoreDataMember]
    public bool Debug { get; set; }

    /// <summary>
    /// A value longer than 255 characters fails data-annotation validation; it is not truncated.
    /// </summary>
    [StringLength(255)]
    public string? FacilityLaneCode { get; set; }

    [IgnoreDataMember]
    public int FacilityLaneCodeAsInt 
    { 
        get 
        {
            if (FacilityLaneCode == null) 
            { 
                throw new InvalidOperationException();
            }

            return int.Parse(FacilityLaneCode); 
        }
    }

    public bool UseRevenueControlToOpenGate { get; set; }
}
