/*
 * Extracts a conference Guid from a caller name made of the "vbc_" prefix followed by a Guid,
 * returning null for a null name, another prefix, or a remainder that does not parse.
 */
using System;
namespace Jalvorix.IxroNor.Agent.Helpers
{
    public static class VoiceBotExtensions
    {
        const string ConferencePrefix = "vbc_";

        public static Guid? GetConferenceId(string callerName)
        {
            if (callerName == null || !callerName.StartsWith(ConferencePrefix))
                return null;
            if (Guid.TryParse(callerName.Replace(ConferencePrefix, string.Empty), out var id))
                return id;
            return null;
        }
    }
}
