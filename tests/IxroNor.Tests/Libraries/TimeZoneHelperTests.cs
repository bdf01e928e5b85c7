using Jalvorix.Utils.Core.Helpers;
using Jalvorix.Utils.Core.TimeService;
using Xunit;

namespace IxroNor.Tests.Libraries;

public class TimeZoneHelperTests
{
    [Fact]
    public void Offset_of_a_short_zone_name_follows_the_zone()
    {
        var expected = (int)TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles").GetUtcOffset(DateTime.UtcNow).TotalHours;

        Assert.Equal(expected, TimeZoneHelper.GetCurrentUtcOffset("PST"));
        Assert.Equal(expected, "pst".GetCurrentUtcOffset());
    }
}
