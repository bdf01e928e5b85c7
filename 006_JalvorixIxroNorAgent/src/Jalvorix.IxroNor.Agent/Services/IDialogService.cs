/*
 * Exposes exactly one getter-only property for each window or dialog, so callers reach the splash,
 * update, URL setup, support, receipt, ticket and SMS windows through this one service.
 */
using Jalvorix.IxroNor.Agent.View.Dialogs;
using Jalvorix.IxroNor.Agent.View.SplashScreens;

namespace Jalvorix.IxroNor.Agent.Services;

public interface IDialogService
{
    SplashScreenWindow SplashScreen { get; }
    UpdateScreenWindow UpdateScreen { get; }

    SetupIxroNorUrlDialog IxroNorUrlDialog { get; }

    SupportDialog SupportDialog { get; }

    ReceiptDialog ReceiptDialog { get; }

    CreateTicketDialog CreateTicketDialog { get; }

    SmsDialog SmsDialog { get; }
}
