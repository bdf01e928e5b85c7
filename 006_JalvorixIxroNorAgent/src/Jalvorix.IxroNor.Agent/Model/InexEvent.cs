namespace Jalvorix.IxroNor.Agent.Model;

using System;
using System.Collections.Generic;

/// <summary>
/// Plate-read event; every collection in it stays null unless the payload supplies it.
/// </summary>
public class InexEvent
{
    public long TransactionId { get; set; }
    public string TransactionGuid { get; set; }    // уникальный идентификатор транзакции (GUID).
    public DateTime TransactionTimestamp { get; set; }
    public int LaneId { get; set; }                // Идентификатор линии, изначально указанный в утилите INEXConfiguration для данных ворот 
    public string LaneName { get; set; }           // Имя линии, изначально указанный в утилите INEXConfiguration для данных ворот 
    public string PlateRead { get; set; }          // Номер, распознанный сервером; если таковой имеется.
    /// <summary>
    /// Plain int, so a missing value reads as 0 and cannot be told apart from a zero confidence.
    /// </summary>
    public int PlateReadConfidence { get; set; }   // Номер уверенности, возвращается только для событий таблицы, не для предупреждения "Open Gate". Если номер считывает INEX, это граница (от 0 до 100). Если номер считывается сторонним LPR, этот номер возвращается со стороннего LPR.
    public string PlateState { get; set; }         // номер региона.
    /// <summary>
    /// No initializer: null when absent, so check before iterating the images.
    /// </summary>
    public List<InexEventImage> Images { get; set; }
}

public class InexEventImage
{
    public string ImageGuid { get; set; }       // возвращает уникальный GUID для данного изображения. Это GUID пригодится в API для команды "GetImageByGUID".
    public List<string> ImageTags { get; set; } // регион (GB, US, CA) вернулся из OCR. Этот тип изображения всегда "PLATE_IMAGE". LP_IMAGE - является лучшим кандидатом для региона, если его необходимо запросить.
    public string ImageEncoding { get; set; }   // "BMP", "JPG", "PNG" и т.д. данные изображения.
    public string ImageData { get; set; }       // данные изображения закодированы в base64. Декодируйте, чтобы получить исходные данные изображения.
}
