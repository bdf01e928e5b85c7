using System.Diagnostics;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

/// <summary>
/// Debugger shows the path and selection state, e.g. "Title True".
/// </summary>
[DebuggerDisplay("{Path} {IsSelected}")]
public class HistoryColumnViewModel : ViewModelBase
{
    private string _title;
    private string _path;

    private bool _isSelected;
    private bool _isStatic;
    public string Title { get => _title; set { _title = value; OnPropertyChanged(nameof(Title)); } }
    public string Path { get => _path; set { _path = value; OnPropertyChanged(nameof(Path)); } }
    public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); } }
    public bool IsStatic { get => _isStatic; set { _isStatic = value; OnPropertyChanged(nameof(IsStatic)); } }
    /// <summary>
    /// Sent with history requests only when it is non-null and the column is selected and not
    /// static.
    /// </summary>
    public Field DynamicField { get; private set; }

    /// <summary>
    /// The constructor writes the backing fields directly, so no PropertyChanged is raised while
    /// the column is built.
    /// </summary>
    public HistoryColumnViewModel(string title, string path, bool isSelected, bool isStatic, Field dynamicField = null)
    {
        _title = title;
        _path = path;
        _isSelected = isSelected;
        _isStatic = isStatic;
        DynamicField = dynamicField;
    }
}
