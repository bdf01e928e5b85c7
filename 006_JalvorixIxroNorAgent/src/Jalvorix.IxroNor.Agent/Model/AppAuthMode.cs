/*
 * Picks between two sign-in modes, Azure and IxroNor.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public enum AppAuthMode
{
    Azure,
    IxroNor
}
