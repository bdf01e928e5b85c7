/*
 * Who sent a chat message: Visitor is 0, Agent 1, Server 2.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum ChatMessageSource
{
    Visitor,
    Agent,
    Server
}
