/*
 * One page of call history items, with a settable total count.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;

public interface ICallHistoryResponse
{
    int TotalCount { get; set; }
    List<ICallHistoryItem> Calls { get; }
}
