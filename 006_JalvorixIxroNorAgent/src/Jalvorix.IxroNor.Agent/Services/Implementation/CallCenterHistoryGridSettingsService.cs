/*
 * Gives the call-center history grid its own settings file under the local application data folder
 * and its own fixed default columns. The constructor replaces the base column dictionary with one
 * that holds only these defaults, so no Model.History properties are added by reflection. Dynamic
 * fields passed to GetAllFields are still merged in.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class CallCenterHistoryGridSettingsService : BaseCallHistoryGridSettingsService, ICallCenterHistoryGridSettingsService
{
    public override string SettingsFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ixronor.callcenterhistory.json");

    public CallCenterHistoryGridSettingsService(ILogger<CallHistoryGridSettingsService> logger, IWpfNotificationsService notificationsService) : base(logger, notificationsService)
    {
        // This runs before anything reads Value, so the base lazy factory is never invoked.
        _uniqueColumns = new(() =>
        {
            var defaults = GetDefaults();

            Dictionary<string, HistoryColumnViewModel> dictionary = [];

            foreach (HistoryColumnViewModel column in defaults)
            {
                dictionary.TryAdd(column.Path, column);
            }

            return dictionary;
        });
    }

    /// <summary>
    /// Static, so every instance shares these column objects, and GetAllFields sets IsSelected on
    /// them directly.
    /// </summary>
    private static readonly HashSet<HistoryColumnViewModel> DefaultHistoryColumns = [
        new HistoryColumnViewModel("Id", "Id", true, true),
        new("Session Id", "SessionId", true, true),
        new("Contact Id", "ContactId", true, true),
        new("Contact Name", "ContactName", true, true),
        new("Contact Number", "ContactNumber", true, true),
        new("Queue Id", "QueueId", true, true),
        new("Queue Name", "QueueName", true, true),
        new("Handled", "Handled", true, true),
        new("Call Time", "CallTime", true, true),
        new("Call Time End", "CallTimeEnd", true, true),
        new("Is Incoming Call", "IsIncomingCall", true, true),
        new("Is Missing", "IsMissing", true, true),
        new("Is Callback", "IsCallback", true, true),
        new("Handling Time", "HandlingTime", true, true),
        new("Incident Id", "IncidentId", true, true),
    ];

    public override HashSet<HistoryColumnViewModel> GetDefaults()
    {
        return DefaultHistoryColumns;
    }
}
