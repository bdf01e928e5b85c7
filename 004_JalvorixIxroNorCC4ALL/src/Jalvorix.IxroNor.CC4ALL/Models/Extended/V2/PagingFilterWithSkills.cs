/*
 * Adds a skills string and a LicenseRefreshNeeded flag to paging.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public class PagingFilterWithSkills : PagingFilter
    {
        public string Skills { get; set; }

        public bool LicenseRefreshNeeded { get; set; }
    }
}
