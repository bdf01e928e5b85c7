/*
 * Holds one wrap-up code with its id, name and level; only Name carries a Log tag.
 */
using Serilog.Events;
using Jalvorix.IxroNor.Common.Logging;

namespace Jalvorix.IxroNor.CC4All.Models.Extended
{
    [LogFilterEnabled]
    public class WrapUpCodeDto
    {
        public string? Id { get; set; }

        [Log(LogEventLevel.Information)]
        public string? Name { get; set; }

        public int Level { get; set; }
    }
}
