/*
 * LocationRate is a rate row whose RateStr always shows two decimals in the current culture; for
 * example, 5m gives "5.00". RateItem is a named rate with an optional price.
 */
using System;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.Model;

public class LocationRate
{
    public int Order { get; set; }
    public string Time { get; set; }
    public string Days { get; set; }
    public decimal Rate { get; set; }
    public string RateStr => Rate.ToString("0.00");
    public DateTimeOffset? UpdatedAt { get; set; }
    public RevenueRate RevenueRate { get; set; }
}

public class RateItem
{
    public string Id { get; set; }
    public string Name { get; set; }
    public decimal? Rate { get; set; }
    public RevenueRate RevenueRate { get; set; }
}
