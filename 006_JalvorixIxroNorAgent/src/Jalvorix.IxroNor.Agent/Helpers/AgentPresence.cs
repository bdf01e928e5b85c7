/*
 * Packs a presence value and optional notes, which default to empty, into a new PresenceEventArgs
 * instance.
 */
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Utils.Enums;

namespace Jalvorix.IxroNor.Agent.Helpers;

public static class AgentPresence
{
	public static PresenceEventArgs SetPresence(Presence presence, string notes = "")
	{
		return new PresenceEventArgs
		{
			Presence = presence,
			Notes = notes,
		};
	}
}
