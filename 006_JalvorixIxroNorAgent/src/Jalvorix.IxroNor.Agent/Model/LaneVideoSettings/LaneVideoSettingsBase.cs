/*
 * Base for lane video settings: subclasses override StreamSource with their enum value, and the
 * base itself reports 0.
 */
using AutoMapper.Configuration.Annotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalvorix.IxroNor.Agent.Model.LaneVideoSettings
{
    public class LaneVideoSettingsBase
    {
        public bool? IsPrimary { get; set; }

        public virtual int StreamSource => 0;

        /// <summary>
        /// Both attributes keep this computed enum out of persistence and AutoMapper mapping.
        /// </summary>
        [NotMapped]
        [Ignore]
        public StreamSourceType StreamSourceTypeEnum => (StreamSourceType)StreamSource;
    }
}
