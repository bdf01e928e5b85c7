/*
 * Media channel kinds valued 0 to 4, with Call at 0 and SocialMedia at 4.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum MediaType
{
    Call,
    Mail,
    Instant,
    Chat,
    SocialMedia
}
