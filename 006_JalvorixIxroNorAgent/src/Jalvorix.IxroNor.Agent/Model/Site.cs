using System.Collections.Generic;
using System.Text.Json.Serialization;
using Serilog.Events;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.Agent.Model;

/// <summary>
/// Only SiteID and Name carry the Log attribute. AccessType is read and written by enum name (e.g.
/// "PUBLIC"), and an unknown name fails deserialization.
/// </summary>
[LogFilterEnabled]
public class Site
{
    /// <summary>
    /// ID сайта для который для данной гарантии можно использовать.
    /// </summary>
    [Log(LogEventLevel.Information)]
    public string? SiteID { get; set; }
    
    [Log(LogEventLevel.Information)]
    public string? Name { get; set; }

    /// <summary>
    /// Страна работы СИ.
    /// </summary>
    /// <example>USA</example>
    public string? Country { get; set; }

    /// <summary>
    /// Контактные данные.
    /// </summary>
    public SiteContact? Contact { get; set; }
    
    /// <summary>
    /// Тип доступа на сайт зарядных станций.
    /// <example>PUBLIC</example>
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public AccessType AccessType { get; set; }

    /// <summary>
    /// Состояние или провинция в США или стране, указанной в countryCode.
    /// </summary>
    /// <example>EJ</example>
    public string? State { get; set; }

    /// <summary>
    /// Полный адрес места, включая почтовый код, в котором установлена ​​зарядная станция.
    /// </summary>
    public string? Address { get; set; }

    /// <summary>
    /// Короткое описание сайта зарядных станций.
    /// <example>Site near restaurant</example>
    /// </summary>
    public string? Description { get; set; }
    
    /// <summary>
    /// Локация объекта, где установлена ​​зарядная станция. 
    /// </summary>
    public Geometry? Geometry { get; set; }
    
    /// <summary>
    /// Код часового пояса, в котором зарядная станция работает в формате IANA.
    /// <example>Europe/Berlin</example>
    /// </summary>
    public string? TimeZone { get; set; }
    
    /// <summary>
    /// Доступные картинки
    /// </summary>
    public List<Image>? Images { get; set; }
    
    public List<SiteStationInfo>? Stations { get; set; }
}

public class SiteContact
{
    public string? Email { get; set; }
    public string? Name { get; set; }
    public string? Phone { get; set; }
}

/// <summary>
/// Non-nullable doubles: a missing coordinate reads as 0, so 0,0 cannot be told from an absent
/// value.
/// </summary>
public class Geometry
{
    /// <summary>
    /// Широта места.
    /// <example>47.53444</example>
    /// </summary>
    public double Latitude { get; set; }

    /// <summary>
    /// Долгота места.
    /// <example>9.38</example>
    /// </summary>
    public double Longitude { get; set; }
}

public class Image
{
    /// <summary>
    /// Прямая ссылка на фотографию.
    /// </summary>
    /// <example>https://photos.example/uBYmMHyR/winterurlaub-in-graubuenden.jpg</example>
    public string Url { get; set; }
}

public class SiteStationInfo
{
    public string? StationID { get; set; }
    
    /// <summary>
    /// Returns StationID as is, so it can return null when no ID was set.
    /// </summary>
    public override string ToString()
    {
        return StationID;
    }
}
