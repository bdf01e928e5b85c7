/*
 * Adds a single OnlyActive switch to the skill-aware paging settings.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public sealed class PagingFilterForActiveUsers : PagingFilterWithSkills
    {
        public bool OnlyActive { get; set; }
    }
}
