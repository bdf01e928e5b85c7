/*
 * Station data shapes: a site lookup by id and single-object wrappers for a site, station, tariff
 * and charge session, each of which may be null. A collection of charge session summaries
 * completes the set.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetNoodoeSiteRequest
{
    /// <summary>
    /// The site id is optional text; no format is checked here.
    /// </summary>
    public string? SiteId { get; set; }
}

public class NoodoeSiteResponse : Response
{
    public Site? Site { get; set; }
}

public class NoodoeStationResponse : Response
{
    public Station? Station { get; set; }
}

public class NoodoeStationTariffResponse : Response
{
    public Tariff? Tariff { get; set; }
}

/// <summary>
/// Uses the collection envelope, so it also carries Groups, Total and RepositoryVersion.
/// </summary>
public class NoodoeStationChargeSessionsResponse : CollectionResponse<ChargeSessionInfo>
{
}

public class NoodoeChargeSessionResponse : Response
{
    public ChargeSession? ChargeSession { get; set; }
}
