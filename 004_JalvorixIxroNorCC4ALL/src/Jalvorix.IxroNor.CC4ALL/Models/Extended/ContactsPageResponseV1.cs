/*
 * Same page shape as ContactsPageResponse, but its list holds concrete CC4AllExtendedContact
 * objects.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;

public class ContactsPageResponseV1
{
	public int PageIndex { get; set; }
	public int PageSize { get; set; }
	public int Count { get; set; }
	public List<CC4AllExtendedContact> ResultList { get; set; }
}
