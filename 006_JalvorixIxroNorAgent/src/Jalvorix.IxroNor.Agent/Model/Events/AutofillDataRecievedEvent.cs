/*
 * Prism event carrying a tuple of a string key and an untyped value.
 */
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class AutofillDataRecievedEvent : PubSubEvent<(string key, object value)>
{
}
