using System.Diagnostics.CodeAnalysis;

namespace Jalvorix.IxroNor.Agent.Model.Enums;

/// <summary>
/// Different report formats, they have different format type values.
/// <br/>
/// Use name for display, value for passing to the back-end.
/// </summary>
[SuppressMessage("Design", "CA1069:Enums values should not be duplicated", Justification = "These values come from the back-end. They won't change")]
public enum ReportFormat
{
    /// <summary>
    /// Explicit values are what the back-end receives, so they must not be renumbered or reordered.
    /// </summary>
    Excel = 0x2,
    Html = 0x4,
    Json = 0x8
}
