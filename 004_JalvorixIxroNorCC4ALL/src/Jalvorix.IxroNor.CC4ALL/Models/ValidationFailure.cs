/*
 * One validation error: member name, numeric type and message.
 */
namespace Jalvorix.IxroNor.CC4All.Models
{
    public class ValidationFailure
    {
        public string MemberName { get; set; }
        public int Type { get; set; }
        public string Message { get; set; }
    }
}
