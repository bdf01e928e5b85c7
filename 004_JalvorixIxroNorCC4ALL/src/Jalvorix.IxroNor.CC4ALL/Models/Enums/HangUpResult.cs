namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum HangUpResult
{
    Success,
    Error,
    CurrentCallNotFound,
    CurrentCallIsDifferent
}
