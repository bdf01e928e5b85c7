/*
 * Plain data holders with public get/set properties and no behaviour. IPParkingParkerInfoViewModel
 * groups one parker's details into five sections: parker, licence plate, card, entry and amount.
 * Each section is its own class. TransientDetailsVM carries a flat set of transient fields in a
 * single object. Dates and amounts are nullable, so any of them may be absent.
 */
using System;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.IPParking
{
  /// <summary>
  /// Nothing here creates the section objects, so each one may be null and callers must check it
  /// before reading its nested fields.
  /// </summary>
  public class IPParkingParkerInfoViewModel
  {
    public ParkerInfoVM ParkerInfo { get; set; }
    public LicensePlateVM LicensePlate { get; set; }
    public CardVM Card { get; set; }
    public EntryInfoVM EntryInfo { get; set; }
    public AmountVM Amount { get; set; }
  }

  public class ParkerInfoVM
  {
    public long? IdentificationID { get; set; }
    public string Name { get; set; }
    public string Present { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
    public string Status { get; set; }
  }

  public class LicensePlateVM
  {
    public string Country { get; set; }
    public string Number { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
    public string Status { get; set; }
  }

  public class CardVM
  {
    public string ExternalID { get; set; }
    public string InternalID { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
    public string Status { get; set; }
    public string Medium { get; set; }
    public string Publisher { get; set; }
    public string Encrypted { get; set; }
    public string RegistrationCode { get; set; }
  }

  public class EntryInfoVM
  {
    public string Terminal { get; set; }
    public DateTime? Time { get; set; }
    public string Facility { get; set; }
  }

  public class AmountVM
  {
    /// <summary>
    /// Amount due is a nullable decimal here, while TransientDetailsVM holds its amounts as
    /// nullable double.
    /// </summary>
    public decimal? AmountDue { get; set; }
  }

  public class TransientDetailsVM
  {
    public string LicensePlate { get; set; }
    public string CardNumber { get; set; }
    public string TicketNumber { get; set; }
    public string InternalID { get; set; }
    public string SubscriptionModel { get; set; }
    public string Status { get; set; }
    public string Presence { get; set; }
    public DateTime? EntryTime { get; set; }
    public DateTime? ExitTime { get; set; }
    public string Facility { get; set; }
    public double? AmountDue { get; set; }
    public double? AmountPaid { get; set; }
    /// <summary>
    /// Duration is held as text, not as a TimeSpan.
    /// </summary>
    public string Duration { get; set; }
    public string Subscription { get; set; }

  }

}
