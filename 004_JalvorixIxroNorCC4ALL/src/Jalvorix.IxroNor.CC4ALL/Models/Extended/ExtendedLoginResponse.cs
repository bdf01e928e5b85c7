
/*
 * Wraps a login reply: extended login data, an int result code, validation failures and an untyped
 * exception value.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended;
public class ExtendedLoginResponse
{
    public ExtendedLoginData Data { get; set; }
    public int Result { get; set; }
    public List<ValidationFailure> ValidationFailures { get; set; }
    public object Exception { get; set; }
}
