/*
 * LocationIFrameTab configures a titled, ordered URL tab for a lot, with an enabled switch and an
 * optional basic-auth username and password.
 */
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

public class LocationIFrameTab: EntityBase
{
    public string Title { get; set; }
    public int? Order { get; set; }
    public bool Enabled { get; set; }
    public string Url { get; set; }
    
    public bool BasicAuthEnabled { get; set; }
    
    public string Username { get; set; }
    
    public string Password { get; set; }
    
    [JsonPropertyName("fkLot")]
    public long LotId { get; set; }
}
