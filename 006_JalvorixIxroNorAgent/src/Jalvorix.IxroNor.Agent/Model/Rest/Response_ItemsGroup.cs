/*
 * One node of a grouped result. Items holds either a list of leaf objects or a list of child
 * groups, and GroupObjects and Subgroups are typed views over that one slot. HasSubgroups says
 * which form is expected, but nothing here ties it to Items. Aggregates is a two-level map from
 * strings to numbers that starts empty.
 */
using System.Collections.Generic;

namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class ItemsGroup<T>
{
    public string? Value { get; set; }
    public bool HasSubgroups { get; set; }
    public string? Field { get; set; }
    /// <summary>
    /// Starts empty, so enumerating it needs no null check; reading a missing key through the
    /// indexer still throws.
    /// </summary>
    public Dictionary<string, Dictionary<string, double>> Aggregates { get; set; } = [];

    /// <summary>
    /// Shared storage for both views below; it can hold only one form at a time.
    /// </summary>
    public object? Items { get; set; }

    public List<T>? GroupObjects
    {
        get
        {
            // The as-cast returns null when Items holds anything that is not a List<T>, such as a
            // list of subgroups.
            return Items as List<T>;
        }

        set
        {
            // Replaces whatever Items held, so setting GroupObjects makes Subgroups return null.
            Items = value;
        }
    }

    public List<ItemsGroup<T>>? Subgroups
    {
        get
        {
            // Null when Items holds leaf objects instead.
            return Items as List<ItemsGroup<T>>;
        }
        set
        {
            // Overwrites Items and discards any leaf list.
            Items = value;
        }
    }
}
