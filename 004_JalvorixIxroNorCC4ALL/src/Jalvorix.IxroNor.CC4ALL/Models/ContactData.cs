/*
 * Pairs a Count with a ResultList of contacts; nothing ties Count to the list's length.
 */
namespace Jalvorix.IxroNor.CC4All.Models
{
    public class ContactData
    {
        public int Count { get; set; }
        public List<Cc4AllContact> ResultList { get; set; }
    }
}
