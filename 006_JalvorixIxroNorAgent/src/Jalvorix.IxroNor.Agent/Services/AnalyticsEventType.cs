namespace Jalvorix.IxroNor.Agent.Services;

/// <summary>
/// A kind of event sent to the analytics service; <see cref="Name"/> is the event type it is recorded under.
/// </summary>
public sealed class AnalyticsEventType
{
    public static readonly AnalyticsEventType AudioQualityOpen = new("Audio Quality Open");

    public static readonly AnalyticsEventType AudioQualitySubmitted = new("Audio Quality Submitted");

    public static readonly AnalyticsEventType CallHistoryOpen = new("Call History Open");

    public static readonly AnalyticsEventType Consult = new("Consult");

    public static readonly AnalyticsEventType ConsultContactOpen = new("Consult Contact Open");

    public static readonly AnalyticsEventType ConsultContactSelected = new("Consult Contact Selected");

    public static readonly AnalyticsEventType ConsultDialpadCall = new("Consult Dialpad Call");

    public static readonly AnalyticsEventType ConsultDialpadOpen = new("Consult Dialpad Open");

    public static readonly AnalyticsEventType ConsultTeamsContactOpen = new("Consult Teams Contact Open");

    public static readonly AnalyticsEventType ConsultTeamsContactSelected = new("Consult Teams Contact Selected");

    public static readonly AnalyticsEventType CreateTicketOpen = new("Create Ticket Open");

    public static readonly AnalyticsEventType CreateTicketSubmitted = new("Create Ticket Submitted");

    public static readonly AnalyticsEventType CustomerReceiptOpen = new("Customer Receipt Open");

    public static readonly AnalyticsEventType CustomerReceiptSubmitted = new("Customer Receipt Submitted");

    public static readonly AnalyticsEventType Exception = new("Exception");

    public static readonly AnalyticsEventType Exit = new("Exit");

    public static readonly AnalyticsEventType HangUp = new("Hang Up");

    public static readonly AnalyticsEventType Hold = new("Hold");

    public static readonly AnalyticsEventType HomeClicked = new("Home Clicked");

    public static readonly AnalyticsEventType LaneSelected = new("Lane Selected");

    public static readonly AnalyticsEventType LocationDirectoryLaneSelected = new("Location Directory Lane Selected");

    public static readonly AnalyticsEventType LocationDirectoryLocationSelected = new("Location Directory Location Selected");

    public static readonly AnalyticsEventType LocationDirectoryOpen = new("Location Directory Open");

    public static readonly AnalyticsEventType LogIn = new("Log In");

    public static readonly AnalyticsEventType LogOut = new("Log Out");

    public static readonly AnalyticsEventType ParconectTab = new("Parconect Tab");

    public static readonly AnalyticsEventType RevenueControlActionExecuted = new("Revenue Control Action Executed");

    public static readonly AnalyticsEventType RevenueControlMonthlyOpen = new("Revenue Control Monthly Open");

    public static readonly AnalyticsEventType RevenueControlOpen = new("Revenue Control Open");

    public static readonly AnalyticsEventType RevenueControlResetMonthlyExecuted = new("Revenue Control Reset Monthly Executed");

    public static readonly AnalyticsEventType SetMaintenanceMode = new("Set Maintenance Mode");

    public static readonly AnalyticsEventType SmsFormOpened = new("Sms Form Opened");

    public static readonly AnalyticsEventType SmsSend = new("Sms Send");

    public static readonly AnalyticsEventType SoftReset = new("Soft Reset");

    public static readonly AnalyticsEventType StartCharging = new("Start Charging");

    public static readonly AnalyticsEventType StopCharging = new("Stop Charging");

    public static readonly AnalyticsEventType SubmitAndClose = new("Submit And Close");

    public static readonly AnalyticsEventType Transfer = new("Transfer");

    public static readonly AnalyticsEventType TransferContactOpen = new("Transfer Contact Open");

    public static readonly AnalyticsEventType TransferContactSelected = new("Transfer Contact Selected");

    public static readonly AnalyticsEventType TransferDialpadCall = new("Transfer Dialpad Call");

    public static readonly AnalyticsEventType TransferDialpadOpen = new("Transfer Dialpad Open");

    public static readonly AnalyticsEventType TransferTeamsContactOpen = new("Transfer Teams Contact Open");

    public static readonly AnalyticsEventType TransferTeamsContactSelected = new("Transfer Teams Contact Selected");

    public static readonly AnalyticsEventType UnHold = new("Un Hold");

    public static readonly AnalyticsEventType VendGate = new("Vend Gate");

    private AnalyticsEventType(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public override string ToString()
    {
        return Name;
    }
}
