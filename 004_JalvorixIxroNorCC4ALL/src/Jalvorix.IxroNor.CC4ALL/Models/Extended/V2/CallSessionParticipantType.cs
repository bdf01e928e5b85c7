/*
 * Call-session participant roles, implicitly numbered with Caller as zero.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2;

public enum CallSessionParticipantType
{
    Caller,
    Bot,
    PrimaryAgent,
    SecondaryAgent,
    Supervisor,
    Observer
}
