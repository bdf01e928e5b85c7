/*
 * One page of contacts with paging numbers; its items are typed as the ICC4AllExtendedContact
 * interface.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;
public  class ContactsPageResponse
{
	public int PageIndex { get; set; }
	public int PageSize { get; set; }
	public int Count { get; set; }
	public List<ICC4AllExtendedContact> ResultList { get; set; }
}
