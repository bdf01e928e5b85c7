/*
 * Defines a request event whose arguments describe a history query with a date range, paging,
 * dynamic fields, column filters and sorts, and a refresh event that returns result rows with a
 * total count. IsIncidentsHistory appears on both argument types.
 */
using System;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using System.Collections.Generic;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class HistoryRequestEvent : PubSubEvent<HistoryRequestEventArgs>
{
}

public class HistoryRequestEventArgs
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public long? LotId { get; set; }
    public int Limit { get; set; }
    public int Skip { get; set; }
    public IReadOnlyCollection<Field> DynamicFields { get; set; }
    public IReadOnlyCollection<FilteringInfo> ColumnFilters { get; set; }
    public IReadOnlyCollection<SortingInfo> ColumnSorts { get; set; }
    public bool IsIncidentsHistory { get; set; }
}

public class RefreshHistoryEvent : PubSubEvent<RefreshHistoryEventArgs>
{
}

public class RefreshHistoryEventArgs
{
    /// <summary>
    /// History is typed as plain objects, so subscribers must know the concrete row type they
    /// receive.
    /// </summary>
    public IEnumerable<object> History { get; set; }
    public long Total { get; set; }
    public bool IsIncidentsHistory { get; set; }
}
