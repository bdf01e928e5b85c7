/*
 * Declares incident persistence: saving incidents and receipts, paging history, updating notes and
 * uploading a video record, with result shapes ranging from RestResponse to bool and tuples.
 */
using RestSharp;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IIncidentClient
{
    Task<RestResponse<SaveIncidentResponse>> SaveIncident(SaveIncidentRequest request);
    Task<bool> SaveReceiptAsync(Receipt receipt);
    /// <summary>
    /// History is paged by skip and limit, which default to the first 20 rows, and the result may
    /// be null.
    /// </summary>
    Task<RefreshHistoryEventArgs?> GetHistory(DateTime start, DateTime end, long? lotId, IEnumerable<Field> fields, IEnumerable<FilteringInfo> columnFilters,
        IEnumerable<SortingInfo> columnSorts, int limit = 20, int skip = 0);
    Task<(bool Result, string? Error)> UpdateNotes(string notes, string oldNotes, string? agentName, long incidentId, bool sendAlert);
    Task<(bool, string)> UploadVideoRecord(long incidentId, string agentSip, string filename);
}
