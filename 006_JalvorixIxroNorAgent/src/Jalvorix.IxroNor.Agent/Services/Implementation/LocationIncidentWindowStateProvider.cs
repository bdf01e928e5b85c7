/*
 * Holds two shared flags: whether the call window is open and whether opening it is currently
 * allowed.
 */
namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class LocationIncidentWindowStateProvider : ILocationIncidentWindowStateProvider
    {
        public bool IsOpened { get; set; } = false;
        public bool IsOpeningEnabled { get; set; } = true;
    }
}
