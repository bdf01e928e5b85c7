/*
 * Prism event with a record holding an optional lane id, an optional time window, a count, a plate
 * and an IsAppendData flag.
 */
using System;
using Prism.Events;

namespace Jalvorix.IxroNor.Agent.Model.Events;

public class RefreshInexDataEvent : PubSubEvent<RefreshInexDataEventArgs>
{
}

public record RefreshInexDataEventArgs(
    long? LaneId,
    DateTimeOffset? From,
    DateTimeOffset? To,
    int Count,
    string LicensePlate,
    bool IsAppendData);
