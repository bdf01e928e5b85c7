/*
 * Models a transaction with nested subscription and parker records. Read-only properties flatten
 * the nested fields onto the transaction so callers need no null checks.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public class ParkchirpTransaction
{
    public DateTime DateCreated { get; set; }
    public string? TransactionId { get; set; }
    public string? LicensePlateNumber { get; set; }
    public string? LicensePlateState { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string? Type { get; set; }
    public ParkchirpSubscription? Subscription { get; set; }
    /// <summary>
    /// Each pass-through uses ?. and so returns null when Subscription is null, rather than
    /// throwing.
    /// </summary>
    public string? SubscriptionId => Subscription?.Id;
    public string? SubscriptionName => Subscription?.SubscriptionName;
    public string? SubscriptionAccountId => Subscription?.AccountId;
    public ParkchirpParker? Parker { get; set; }
    /// <summary>
    /// When Parker is null, all three parker pass-throughs return null.
    /// </summary>
    public string? ParkerId => Parker?.Id;
    public string? ParkerFirstName => Parker?.FirstName;
    public string? ParkerLastName => Parker?.LastName;
    public string? Make { get; set; }
    public string? Model { get; set; }
    public string? Color { get; set; }
    public string? Decal { get; set; }
}

public class ParkchirpSubscription
{
    public string? Id { get; set; }
    public string? SubscriptionName { get; set; }
    public string? AccountId { get; set; }
}

public class ParkchirpParker
{
    public string? Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
}
