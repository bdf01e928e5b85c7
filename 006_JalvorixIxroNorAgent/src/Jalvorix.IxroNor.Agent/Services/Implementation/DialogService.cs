/*
 * Collects the splash, update and dialog windows passed to its primary constructor and exposes
 * each one as a get-only property, so callers reach them through one service.
 */
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.View.SplashScreens;

namespace Jalvorix.IxroNor.Agent.Services.Implementation;

public class DialogService(
    SplashScreenWindow splashScreen,
    UpdateScreenWindow updateScreen,
    SetupIxroNorUrlDialog ixroNorUrlDialog,
    SupportDialog supportDialog,
    ReceiptDialog receiptDialog,
    CreateTicketDialog ticketDialog,
    SmsDialog smsDialog) : IDialogService
{
    /// <summary>
    /// Each property returns the same injected instance for the service's lifetime.
    /// </summary>
    public SplashScreenWindow SplashScreen { get; } = splashScreen;
    public UpdateScreenWindow UpdateScreen { get; } = updateScreen;
    public SetupIxroNorUrlDialog IxroNorUrlDialog { get; } = ixroNorUrlDialog;
    public SupportDialog SupportDialog { get; } = supportDialog;
    public ReceiptDialog ReceiptDialog { get; } = receiptDialog;
    public CreateTicketDialog CreateTicketDialog { get; } = ticketDialog;
    public SmsDialog SmsDialog { get; } = smsDialog;
}
