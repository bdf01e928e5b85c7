using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Serilog.Events;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.Agent.Model;

/// <summary>
/// Only the ID, serial number, settings and site info carry the Log attribute; Ports has none.
/// </summary>
[LogFilterEnabled]
public class Station
{
    /// <summary>
    /// ID станции, который мы видим в UI, уникальный внутри провайдера.
    /// <example>NL-POS-012345</example>
    /// </summary>
    [Log(LogEventLevel.Information)]
    public string? StationID { get; set; }
    
    /// <summary>
    /// Серийный номер станции.
    /// <example>1222353462</example>
    /// </summary>
    [Log(LogEventLevel.Information)]
    public string? SerialNumber { get; set; }

    /// <summary>
    /// Настройки состояния зарядной станции.
    /// <example>{ "MaintenceMode": false }</example>
    /// </summary>
    [Log(LogEventLevel.Information)]
    public StationSettings? Settings { get; set; }

    /// <summary>
    /// Список портов станции
    /// </summary>
    public List<Port>? Ports { get; set; }

    /// <summary>
    /// Инфо по сайту зарядных станций.
    /// <example>{ "SiteID": "1C4154A567CG20"}</example>
    /// </summary>
    [Log(LogEventLevel.Information)]
    public StationSiteInfo? SiteInfo { get; set; }
}

/// <summary>
/// A missing MaintenanceMode reads as false, i.e. the same as not in maintenance.
/// </summary>
[LogFilterEnabled]
public class StationSettings
{
    /// <summary>
    /// Указывает, что зарядный пункт включен или выключен.
    /// <example>false</example>
    /// </summary>
    [Log(LogEventLevel.Information)]
    public  bool MaintenanceMode { get; set; }
}

[LogFilterEnabled]
public class StationSiteInfo
{
    /// <summary>
    /// ID сайта для который для данной гарантии можно использовать.
    /// </summary>
    [Log(LogEventLevel.Information)]
    public string? SiteID { get; set; }
}


/// <summary>
/// Status is read by enum name (e.g. "FREE"); an unknown name fails deserialization of the whole
/// enclosing object. Amperage and Voltage are null when absent.
/// </summary>
public class Port
{
    /// <summary>
    /// ID порта
    /// <example>BE-BEC-E123456-1</example>
    /// </summary>
    public string? PortID { get; set; }

    /// <summary>
    /// Состояние порта
    /// <example>FREE</example>
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public PortStatus Status { get; set; }

    /// <summary>
    /// Список коннекторов
    /// </summary>
    public List<Connector>? Connectors { get; set; }

    /// <summary>
    /// Сила тока в ампер
    /// </summary>
    public Amperage? Amperage { get; set; }

    /// <summary>
    /// Напряжение в вольтах
    /// </summary>
    public Voltage? Voltage { get; set; }
}

/// <summary>
/// ConnectorType is read by enum name, so an unknown type fails deserialization. MaxAmperage and
/// MaxVoltage default to 0 when missing.
/// </summary>
public class Connector
{
    /// <summary>
    /// Тип коннектора
    /// <example>CCS</example>
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ConnectorType ConnectorType { get; set; }

    /// <summary>
    /// Описание коннектора
    /// <example>Plug for Type 2 vehicle charging</example>
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Тип электрического тока
    /// <example>AC3_3_PHASE</example>
    /// </summary>
    public string? PowerType { get; set; }

    /// <summary>
    /// Максимальная сила тока
    /// <example>20</example>
    /// </summary>
    public double MaxAmperage { get; set; }

    /// <summary>
    /// Максимальное напряжение для сосединителя
    /// <example>1000</example>
    /// </summary>
    public double MaxVoltage { get; set; }

    /// <summary>
    /// Картинка коннектора (SVG формат)
    /// </summary>
    public string? Image { get; set; }
}

/// <summary>
/// Wrapper holding one value; Current is in amperes, e.g. 10.
/// </summary>
public class Amperage
{
    /// <summary>
    /// Сила тока
    /// <example>10</example>
    /// </summary>
    public double Current { get; set; }
}

/// <summary>
/// The value is also named Current, but it holds volts, e.g. 230.
/// </summary>
public class Voltage
{
    /// <summary>
    /// Напряжение
    /// <example>230</example>
    /// </summary>
    public double Current { get; set; }
}
