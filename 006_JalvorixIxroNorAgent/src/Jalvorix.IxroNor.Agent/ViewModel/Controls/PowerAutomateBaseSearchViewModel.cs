/*
 * Base for search panels that send a query out and receive the answer as a completion event. A
 * derived class sets _lastCallbackId when it starts a search. The handler accepts only a result
 * whose CallbackId matches that id, ignoring case. It shows the result's data, parses it into
 * key-value rows unless it is an error, then clears the id and IsSearching. Computed properties
 * decide whether the raw text or the parsed rows are shown. Dispose drops the completion
 * subscription.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using System.Text.Json;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

public abstract class PowerAutomateBaseSearchViewModel : ViewModelBase, IDisposable
{
    protected readonly ILogger _logger;
    protected readonly IEventAggregator _eventAggregator;

    public PowerAutomateBaseSearchViewModel(IEventAggregator eventAggregator, ILogger logger)
    {
        _logger = logger;
        _eventAggregator = eventAggregator;

        _eventAggregator.GetEvent<PowerAutomateSearchCompletedEvent>().Subscribe(OnSearchResultCompletedHandler);
    }

    /// <summary>
    /// Null while no search is pending; any result that arrives then is ignored.
    /// </summary>
    protected string _lastCallbackId;

    private bool _isSearching;

    public bool IsSearching
    {
        get => _isSearching;
        set
        {
            _isSearching = value;
            OnPropertyChanged(nameof(IsSearching));
            OnPropertyChanged(nameof(SearchEnabled));
        }
    }

    private string _searchText;

    public string SearchText
    {
        get => _searchText;
        set
        {
            _searchText = value;
            OnPropertyChanged(nameof(SearchText));
            OnPropertyChanged(nameof(SearchEnabled));
        }
    }

    /// <summary>
    /// Example: with SearchText "abc" and no search running this is true; an empty text or a
    /// running search makes it false.
    /// </summary>
    public bool SearchEnabled => !string.IsNullOrEmpty(SearchText) && !IsSearching;

    private string _resultText;
    public string ResultText
    {
        get => _resultText;
        set
        {
            _resultText = value;
            OnPropertyChanged(nameof(ResultText));
            OnPropertyChanged(nameof(IsResultVisible));
            OnPropertyChanged(nameof(IsResultTitleVisible));
        }
    }

    /// <summary>
    /// Can become null when parsing yields no items; ResultKeyValuesEnabled and ParseResult both
    /// allow for that.
    /// </summary>
    protected List<KeyValuePair<string, string>> _keyValuePairs = [];
    public List<KeyValuePair<string, string>> ResultKeyValues { get => _keyValuePairs; }
    public bool ResultKeyValuesEnabled => _keyValuePairs is not null && _keyValuePairs.Count > 0;

    /// <summary>
    /// Keys removed from every parsed item, compared ignoring case.
    /// </summary>
    private string[] _systemFields = ["@odata.etag", "ItemInternalId"];

    /// <summary>
    /// Parsed rows take precedence: the raw text shows only when there is no error, the text is
    /// non-empty and no rows were parsed.
    /// </summary>
    public bool IsResultVisible => !IsError && !string.IsNullOrEmpty(_resultText) && !(ResultKeyValuesEnabled);
    public bool IsResultTitleVisible => IsResultVisible || ResultKeyValuesEnabled;

    private void OnSearchResultCompletedHandler(PowerAutomateSearchResult searchResult)
    {
        // A result with a null CallbackId, or one from an earlier search, fails this check and is
        // ignored.
        if (searchResult.CallbackId?.Equals(_lastCallbackId, StringComparison.InvariantCultureIgnoreCase) ?? false)
        {
            ResultText = searchResult.Data;
            if(!searchResult.IsError)
                ParseResult(ResultText);
            IsError = searchResult.IsError;
            ErrorMessage = searchResult.IsError ? searchResult.ErrorMessage ?? string.Empty : string.Empty;

            _lastCallbackId = null;
            IsSearching = false;
        }
    }

    /// <summary>
    /// Expects a JSON object whose "text" property holds an array of objects, either directly or as
    /// a JSON string. All keys of all items are flattened into one list in order, minus the system
    /// fields. Example: [{"Name":"A","ItemInternalId":"1"}] yields one pair, Name = A.
    /// </summary>
    void ParseResult(string data)
    {
        _keyValuePairs?.Clear();

        // Rows are cleared first, so blank data or a failed parse leaves no stale rows.
        if (string.IsNullOrWhiteSpace(data)) return;

        try
        {
            var document = JsonDocument.Parse(data);
            if (document != null)
            {
                // A missing "text" property throws; like any parse failure it is logged below.
                var text = document.RootElement.GetProperty("text");
                var items =
                JsonSerializer.Deserialize<IEnumerable<IDictionary<string, object>>>(text.ToString());
                _keyValuePairs = items?.SelectMany(item => item.Keys.Where(key => !_systemFields.Any(sf => sf.Equals(key, StringComparison.InvariantCultureIgnoreCase)))
                .Select(key => new KeyValuePair<string, string>(key, item[key]?.ToString()))).ToList();
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Failed to parse data: {data}");
        }
        finally
        {
            // Raised in finally so the view updates whether or not parsing succeeded.
            OnPropertyChanged(nameof(ResultKeyValues));
            OnPropertyChanged(nameof(ResultKeyValuesEnabled));
            OnPropertyChanged(nameof(IsResultTitleVisible));
            OnPropertyChanged(nameof(IsResultVisible));
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // Unsubscribes the handler registered in the constructor, whatever the value of disposing.
        _eventAggregator.GetEvent<PowerAutomateSearchCompletedEvent>().Unsubscribe(OnSearchResultCompletedHandler);
    }

    public virtual void Dispose()
    {
        Dispose(true);
    }
}
