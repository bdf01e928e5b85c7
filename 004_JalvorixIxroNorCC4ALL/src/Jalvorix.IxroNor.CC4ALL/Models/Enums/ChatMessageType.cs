/*
 * Chat message kinds valued 0 to 3, from Text to BusinessRule.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum ChatMessageType
{
    Text,
    Attachment,
    PrivateMessage,
    BusinessRule
}
