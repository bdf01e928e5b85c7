/*
 * Defines a request event whose arguments hold a date range, a location id, and column filters and
 * sorts. A matching refresh event returns reservations together with a success flag and error
 * text.
 */
using System;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;
using System.Collections.Generic;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class OcraRequestEvent : PubSubEvent<OcraRequestEventArgs>
{
}
public class OcraRequestEventArgs
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>
    /// LocationId is a string here, unlike the nullable long LotId used by history requests.
    /// </summary>
    public string LocationId { get; set; }
    public IReadOnlyCollection<FilteringInfo> ColumnFilters { get; set; }
    public IReadOnlyCollection<SortingInfo> ColumnSorts { get; set; }
}

public class RefreshOcraEvent : PubSubEvent<RefreshOcraReservationsEventArgs>
{
}

public class RefreshOcraReservationsEventArgs
{
    public IEnumerable<OcraReservation> Reservations { get; set; }
    public bool Success { get; set; }
    public string ResponseErrorMessage { get; set; }
}
