/*
 * Declares the Prism event-aggregator events and their payloads for login, logout and incident
 * handling. Publishers and subscribers meet through the aggregator by event type, so each class
 * here serves as a key and holds no behaviour. Events derived from the non-generic PubSubEvent
 * carry no payload.
 */
using Prism.Events;
using System.Net;
using Jalvorix.IxroNor.Agent.Model.SignalR;

namespace Jalvorix.IxroNor.Agent.Model.Events
{
    public class CredentialEventArgs
    {
        public NetworkCredential Credential { get; set; }
        public AppAuthMode AuthMode { get; set; }
    }

    /// <summary>
    /// Payload for DoLogoutEvent: the remotely logged client and a message to go with it.
    /// </summary>
    public class DoLogoutEventArgs
    {
        public AgentClientInfo RemoteLoggedClient { get; set; }
        public string Message { get; set; }
    }

    public class LoginEvent : PubSubEvent<CredentialEventArgs>
    {
    }

    public class LogoutEvent : PubSubEvent
    {
    }

    public class LogoutCompletedEvent : PubSubEvent
    {
    }

    public class DoLogoutEvent : PubSubEvent<DoLogoutEventArgs>
    {
    }

    public class CredentialEnteredEvent : PubSubEvent<CredentialEventArgs>
    {
    }

    public class IncidentEvent : PubSubEvent<IncidentEventArgs>
    {
    }

    public class IncidentSavedEvent : PubSubEvent<Incident>
    {
    }

    public class OpenIncidentWindowEvent : PubSubEvent
    {
    }

    public class CloseIncidentWindowEvent : PubSubEvent
    {
    }

    public class IncidentSaveFailedEvent : PubSubEvent<IncidentEventArgs>
    {
    }
}
