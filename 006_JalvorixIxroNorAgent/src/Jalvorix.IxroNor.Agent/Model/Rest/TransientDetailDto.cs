namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class TransientDetailDto
    {
        public double? AmountDue { get; set; }
        public double? AmountPaid { get; set; }
        public string? CardNumber { get; set; }
        public string? ExternalCardNumber { get; set; }
        public string? InternalCardNumber { get; set; }
        public string? Facility { get; set; }
        public string? LicensePlate { get; set; }
        public string? Presence { get; set; }
        public string? Status { get; set; }
        public string? Subscription { get; set; }
        public string? SubscriptionModel { get; set; }
        public long? Duration { get; set; }
        public DateTime? EntryTime { get; set; }
        public DateTime? ExitTime { get; set; }
    }

    public class TransientDetailEventDto
    {
        public EventCategory Category { get; set; }
        public SearchType SearchType { get; set; }
        public string? Event { get; set; }
        public string? HostAddress { get; set; }
        public DateTime? Timestamp { get; set; }
    }
}
