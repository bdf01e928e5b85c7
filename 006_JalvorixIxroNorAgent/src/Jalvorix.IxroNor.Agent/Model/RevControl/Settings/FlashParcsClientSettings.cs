/*
 * Settings with a service URL, an auth user and key, and Guid company and location ids.
 */
using System;

namespace Jalvorix.IxroNor.Agent.Model.RevControl.Settings;

public class FlashParcsClientSettings : ClientSettingsBase
{
    public string? ServiceUrl { get; set; }
    public string? AuthUser { get; set; }
    public string? AuthKey { get; set; }
    public Guid CompanyId { get; set; }
    public Guid LocationId { get; set; }
}
