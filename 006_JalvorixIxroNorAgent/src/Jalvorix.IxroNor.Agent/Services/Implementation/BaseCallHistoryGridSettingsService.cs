/*
 * Builds the column list for a call history grid and saves which columns are selected and in what
 * order. Subclasses supply the default columns and the JSON file path. A lazily built dictionary
 * keyed by column Path merges those defaults with other columns. GetAllFields adds dynamic fields
 * to it and applies the saved order, and SaveCurrentSettingsToFile writes the selection back to
 * the same file.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public abstract class BaseCallHistoryGridSettingsService : ICallHistoryGridSettingsService
{
    private readonly ILogger<CallHistoryGridSettingsService> _logger;
    private readonly IWpfNotificationsService _notificationsService;
    /// <summary>
    /// Keyed by Path and built on first access, so a subclass constructor can replace it before
    /// anything reads Value. GetAllFields adds to it on every call, so dynamic fields stay for the
    /// service's lifetime.
    /// </summary>
    protected Lazy<Dictionary<string, HistoryColumnViewModel>> _uniqueColumns;

    public BaseCallHistoryGridSettingsService(
        ILogger<CallHistoryGridSettingsService> logger,
        IWpfNotificationsService notificationsService)
    {
        _logger = logger;
        _notificationsService = notificationsService;
        // Defaults go in first, and TryAdd keeps the first entry for each Path, so a default wins
        // over a Model.History property with the same name. Only properties declared directly on
        // Model.History are read. Each property without a matching default Path becomes a column
        // whose display name and path are both the property name.
        _uniqueColumns = new(() =>
        {
            var initial = typeof(Model.History)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            var defaults = GetDefaults();
            var overriden = initial
                .Where(addProp => defaults.All(defProp => addProp.Name != defProp.Path))
                .Select(x => new HistoryColumnViewModel(x.Name, x.Name, false, true, null))
                .ToList();

            Dictionary<string, HistoryColumnViewModel> dictionary = [];

            foreach (HistoryColumnViewModel column in defaults)
            {
                dictionary.TryAdd(column.Path, column);
            }

            foreach (var column in overriden)
            {
                dictionary.TryAdd(column.Path, column);
            }

            return dictionary;
        });
    }

    public abstract HashSet<HistoryColumnViewModel> GetDefaults();

    public List<HistoryColumnViewModel> GetAllFields(IReadOnlyCollection<Model.Field> dynamicFields)
    {
        if (dynamicFields.Any())
        {
            // cNotes is skipped. For each FieldName, the first field with both names set is used,
            // and names where no field has both are dropped. Static fields lose their leading 'c'
            // characters, so cLane becomes Lane and can match an existing Path, which TryAdd then
            // keeps.
            var values = dynamicFields
                .Where(x => x.FieldName != "cNotes")
                .GroupBy(x => x.FieldName!)
                .Select(x => x.FirstOrDefault(f => f.DisplayName != null && f.FieldName != null))
                .Where(x => x != null)
                .Select((x, _) => new HistoryColumnViewModel(x!.DisplayName, x.IsStatic ? x.FieldName!.TrimStart('c') : x.FieldName, false, x.IsStatic, x));

            foreach (var column in values)
            {
                _uniqueColumns.Value.TryAdd(column.Path, column);
            }
        }

        var final = _uniqueColumns.Value.Select(x => x.Value).ToList();
        Dictionary<string, int> saved = ReadSettingsFromFile().ToDictionary(x => x.FieldName, x => x.Order);

        final.ForEach(x => x.IsSelected = saved.Count == 0 ? GetDefaults().Contains(x) : saved.ContainsKey(x.Path));
        // Saved columns come first, in saved order. With a file holding Lane:0 and Id:1, Lane and
        // Id lead the list and are the only ones selected. With no file or an empty list, the
        // defaults are selected instead.
        List<HistoryColumnViewModel> savedColumns = [.. final.Where(x => saved.ContainsKey(x.Path)).OrderBy(x => saved[x.Path])];
        List<HistoryColumnViewModel> rest = [.. final.Where(x => !saved.ContainsKey(x.Path))];

        return [.. savedColumns, .. rest];
    }

    private class SettingsItem
    {
        public string FieldName { get; set; } = null!;
        public int Order { get; set; }
    }

    /// <summary>
    /// A missing file, a file that deserializes to null, and any read error all give an empty list.
    /// Errors are also logged and shown to the user.
    /// </summary>
    private List<SettingsItem> ReadSettingsFromFile()
    {
        try
        {
            if (!File.Exists(SettingsFilePath))
            {
                return [];
            }

            return JsonConvert.DeserializeObject<List<SettingsItem>>(File.ReadAllText(SettingsFilePath)) ?? [];
        }
        catch (Exception e)
        {
            _logger.LogError(1, e, "Failed to read history grid settings from file");
            _notificationsService.Error("Failed to read history grid settings from file.");
            return [];
        }
    }

    public abstract string SettingsFilePath { get; }

    public void SaveCurrentSettingsToFile(List<HistoryColumnViewModel> columns)
    {
        try
        {
            // Order is the position among selected columns only: if A is selected, B is not and C
            // is, the file holds A:0 and C:1. Saving with nothing selected writes an empty list,
            // so the next load falls back to the defaults.
            List<SettingsItem> saved = [.. columns.Where(x => x.IsSelected).Select((x, idx) => new SettingsItem() { FieldName = x.Path, Order = idx })];
            File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(saved));
        }
        catch (Exception e)
        {
            _logger.LogError(1, e, "Failed to save history grid settings");
            _notificationsService.Error("Failed to save history grid settings.");
        }
    }
}
