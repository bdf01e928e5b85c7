/*
 * Adds queue ids, kept as strings, to the shared paging settings.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public class PagingFilterWithQueueIds : PagingFilter
    {
        public string[] QueueIds { get; set; }
    }
}
