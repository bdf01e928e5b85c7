/*
 * Gives the call history grid a settings file under the local application data folder and a fixed
 * set of default columns. It keeps the base constructor's lazy dictionary, so Model.History
 * properties that are not among these defaults are offered as extra columns. Its file name differs
 * from the call-center one, so the two grids save their layouts separately.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class CallHistoryGridSettingsService : BaseCallHistoryGridSettingsService
{
    public override string SettingsFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ixronor.callhistory.json");

    public CallHistoryGridSettingsService(ILogger<CallHistoryGridSettingsService> logger, IWpfNotificationsService notificationsService) : base(logger, notificationsService)
    {
    }

    /// <summary>
    /// The second argument is the Path that is saved and matched against properties and fields. The
    /// display text can differ from it, as Date does for CallTime.
    /// </summary>
    private static readonly HashSet<HistoryColumnViewModel> DefaultHistoryColumns = [
        new HistoryColumnViewModel("Id", "Id", true, true),
        new("Date", "CallTime", true, true),
        new("H", "H", true, true),
        new("Lot", "LotNumber", true, true),
        new("Location", "LotName", true, true),
        new("Lane", "Lane", true, true),
        new("Issue", "Issue", true, true),
        new("Vend", "Vend", true, true),
        new("Queue", "QueueTime", true, true),
        new("Dur", "CallDuration", true, true),
        new("Wrapup", "Wrapup", true, true),
        new("Total", "TotalTime", true, true),
        new("Rec.", "IsRecordingFound", true, true),
        new("Video", "IsVideoRecordingFound", true, true),
        new("Agent", "Agent", true, true),
        new("Parker", "Parker", true, true),
        new("Source", "CallSource", true, true),
        new("Closed by Agent", "IsCallClosedByAgent", true, true)
    ];

    public override HashSet<HistoryColumnViewModel> GetDefaults()
    {
        return DefaultHistoryColumns;
    }
}
