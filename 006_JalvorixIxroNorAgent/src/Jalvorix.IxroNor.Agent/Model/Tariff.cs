using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvorix.IxroNor.Agent.Model;

/// <summary>
/// PaymentGateway and CostType are read by enum name and fail on unknown names. Elements has no
/// initializer and is null when absent.
/// </summary>
public class Tariff
{
    /// <summary>
    /// Способ оплаты.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public PaymentGateway PaymentGateway { get; set; }
    
    /// <summary>
    /// Тип вычисления стоимости
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public TariffCostType CostType { get; set; }
    
    /// <summary>
    /// Валюта (EUR)
    /// </summary>
    public string? Currency { get; set; }
    
    /// <summary>
    /// Информация о компонентах тарифа
    /// </summary>
    public ICollection<MapTariffElement> Elements { get; set; }
}


/// <summary>
/// Each fee is nullable; null means the payload did not include that fee for this element.
/// </summary>
public class MapTariffElement
{
    /// <summary>
    /// Ограничения для тарифа
    /// </summary>
    public MapTariffRestrictions? Restrictions { get; set; }
    
    /// <summary>
    /// Единовременная плата за подключение
    /// </summary>
    public MapTariffComponent? ConnectionFee { get; set; }
    
    /// <summary>
    /// Плата за занятие парковочного места
    /// </summary>
    public MapTariffComponent? OccupancyFee { get; set; }
    
    /// <summary>
    /// Плата за зарядку
    /// </summary>
    public MapTariffComponent? ChargingFee { get; set; }
}

/// <summary>
/// GracePeriod is a plain int, so 0 when absent.
/// </summary>
public class MapTariffComponent
{
    /// <summary>
    /// Информация о компоненте тарифа.
    /// </summary>
    public FeeInfo? FeeInfo { get; set; }
    
    /// <summary>
    /// Льготный период после неудачной зарядки
    /// </summary>
    public int GracePeriod { get; set; }
}

/// <summary>
/// Times and dates stay as strings and are not parsed here. The numeric limits are non-nullable
/// doubles, so 0 cannot be told apart from an unset limit.
/// </summary>
public class MapTariffRestrictions
{
    /// <summary>
    /// Время начало действия тарифа (15:45)
    /// </summary>
    public string? StartTime { get; set; }
    
    /// <summary>
    /// Время окончания действия тарифа (21:40)
    /// </summary>
    public string? EndTime { get; set; }
    
    /// <summary>
    /// Дата начала использования тарифа в формате YYYY-MM-DD
    /// </summary>
    public string? StartDate { get; set; }
    
    /// <summary>
    /// Дата окончания использования тарифа в формате YYYY-MM-DD
    /// </summary>
    public string? EndDate { get; set; }
    
    /// <summary>
    /// Тарифные платежи действительны только в указанные дни.
    /// </summary>
    public ICollection<DayOfWeek>  DayOfWeek { get; set; }
    
    /// <summary>
    /// Joins enum names, e.g. Monday and Friday give "Monday, Friday". An empty collection gives
    /// "", and a null one throws ArgumentNullException.
    /// </summary>
    public string DayOfWeekStr => string.Join(", ", DayOfWeek);

    /// <summary>
    /// Минимальная продолжительность зарядки (в секундах)
    /// </summary>
    public double MinDuration { get; set; }
    
    /// <summary>
    ///Максимальная продолжительность зарядки (в секундах)
    /// </summary>
    public double MaxDuration { get; set; }
    
    /// <summary>
    /// Минимальный ток (в амперах)
    /// </summary>
    public double MinCurrent { get; set; }
    
    /// <summary>
    /// Максимальный ток (в амперах)
    /// </summary>
    public double MaxCurrent { get; set; }
    
    /// <summary>
    /// Минимальная мощность (в киловаттах)
    /// </summary>
    public double MinPower { get; set; }
    
    /// <summary>
    /// Максимальная мощность (в киловаттах)
    /// </summary>
    public double MaxPower { get; set; }
    
    /// <summary>
    /// Минимальный отданный объем энергии (в киловатт-часах)
    /// </summary>
    public double MinKWh { get; set; }
    
    /// <summary>
    /// Максимальный отданный объем энергии (в киловатт-часах)
    /// </summary>
    public double MaxKWh { get; set; }
}
