/*
 * Sign-in methods valued 0 to 2: Database, ActiveDirectory and Client.
 */
namespace Jalvorix.IxroNor.CC4All.Models.Enums;

public enum LoginType
{
    Database,
    ActiveDirectory,
    Client
}
