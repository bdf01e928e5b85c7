/*
 * Builds revenue-control command requests, sends them through the client, and turns the outcome
 * into user notifications and log entries. CreateRequest makes a request of the requested type and
 * fills it with the lot, lane and call identifiers from the shared settings. SendCommand passes
 * that request to the client. The two ExecuteCommand overloads wrap SendCommand in exception
 * handling and report success. An unsuccessful response goes through
 * CheckErrorsAndCustomizeIfNeeded, which builds the error text and chooses between a warning and
 * an error.
 */
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common;

public abstract class BaseRevenueControlRequestViewModel : ViewModelBase
{
    protected readonly IRevenueControlClient _revenueControlClient;
    /// <summary>
    /// Supplies the LotId, LaneId and CallId that CreateRequest copies into every request.
    /// </summary>
    protected readonly RevenueControlSettings _revenueControlSettings;
    protected readonly IWpfNotificationsService _wpfNotifications;
    protected readonly ILogger _logger;

    protected BaseRevenueControlRequestViewModel(
        IRevenueControlClient revenueControlClient,
        RevenueControlSettings revenueControlSettings,
        IWpfNotificationsService wpfNotifications,
        ILogger logger)
    {
        _revenueControlClient = revenueControlClient;
        _revenueControlSettings = revenueControlSettings;
        _wpfNotifications = wpfNotifications;
        _logger = logger;
    }

    /// <summary>
    /// T is created through Activator.CreateInstance, so it needs a public parameterless
    /// constructor, although the generic constraint does not enforce one; a type without one fails
    /// at run time, not at compile time.
    /// </summary>
    protected T CreateRequest<T>(IRevenueControlCommandParams? commandParams = null) where T : IRevenueControlCommandRequest
    {
        var request = (T)Activator.CreateInstance(typeof(T))!;
        request.LotId = _revenueControlSettings.LotId;
        request.LaneId = _revenueControlSettings.LaneId;
        request.CallId = _revenueControlSettings.CallId;
        request.CommandParams = commandParams;
        return request;
    }

    /// <summary>
    /// The caller picks TResponse. Exceptions from building or sending the request are not caught
    /// here; they propagate to the caller.
    /// </summary>
    protected async Task<TResponse> SendCommand<T, TResponse>(IRevenueControlCommandParams? commandParams)
        where T : IRevenueControlCommandRequest
        where TResponse : Response
    {
        var request = CreateRequest<T>(commandParams);
        return await _revenueControlClient.ExecuteRevenueControlCommandAsync<TResponse>(request);
    }

    /// <summary>
    /// Executes a command request with simple logic: calls the command via client, checks Success flag, shows notifications.
    /// Performs all necessary checks and exception handling.
    /// </summary>
    /// <typeparam name="T">Type of the command request</typeparam>
    /// <param name="commandParams">The parameters of the command to send</param>
    /// <param name="commandName">Name of the command for notifications (e.g., "Close Gate", "Set Price")</param>
    /// <param name="showSuccessNotification">Whether to show success notification (default: true)</param>
    /// <param name="showErrorNotification">Whether to show error notification (default: true)</param>
    /// <returns>True if command succeeded, false otherwise</returns>
    protected async ValueTask<bool> ExecuteCommand<T>(
        IRevenueControlCommandParams? commandParams,
        string? commandName = null,
        bool showSuccessNotification = true,
        bool showErrorNotification = true)
        where T : IRevenueControlCommandRequest
    {
        // The catch below covers the whole send, including request construction. Callers therefore
        // only ever see true or false.
        try
        {
            var response = await SendCommand<T, Response>(commandParams);

            if (response.Success)
            {
                if (showSuccessNotification)
                {
                    _wpfNotifications.Success($"{commandName ?? "Command"} executed successfully.");
                }
            }
            else
            {
                // The showErrorNotification flag is passed on, so the popup can be suppressed, but
                // the failure is still logged.
                CheckErrorsAndCustomizeIfNeeded(response, showErrorNotification);
            }

            // A completed call with Success false returns false here, after the error has been
            // reported.
            return response.Success;
        }
        catch (Exception ex)
        {
            if (showErrorNotification)
            {
                _wpfNotifications.Error($"{commandName ?? "Command"} failed: {ex.Message}.");
            }
            _logger.LogError(ex, $"{commandName ?? "Command"} failed.");
        }
        return false;
    }

    /// <summary>
    /// Unlike the bool overload, this one always shows error notifications, both for an
    /// unsuccessful response and for an exception. It returns the full typed response even when
    /// Success is false, so callers can read its data. After an exception it returns
    /// default(TResponse), which callers must check before reading Success.
    /// </summary>
    protected async ValueTask<TResponse> ExecuteCommand<T, TResponse>(
    IRevenueControlCommandParams? commandParams,
    string? commandName = null,
    bool showSuccessNotification = true)
    where T : IRevenueControlCommandRequest
    where TResponse : Response
    {
        try
        {
            var response = await SendCommand<T, TResponse>(commandParams);

            if (response.Success)
            {
                if (showSuccessNotification)
                {
                    _wpfNotifications.Success($"{commandName ?? "Command"} executed successfully.");
                }
            }
            else
            {
                CheckErrorsAndCustomizeIfNeeded(response);
            }

            return response;
        }
        catch (Exception ex)
        {
            _wpfNotifications.Error($"{commandName ?? "Command"} failed: {ex.Message}.");
            _logger.LogError(ex, $"{commandName ?? "Command"} failed.");
        }
        return default;
    }

    /// <summary>
    /// Example: with ErrorCode "E1", Message "m" and TraceId "t", the text is the generic sentence,
    /// then a blank line, then "Error code: E1", "Message: m" and "Trace ID: t" on separate lines.
    /// Empty parts are skipped.
    /// </summary>
    protected void CheckErrorsAndCustomizeIfNeeded(Response response, bool showErrorNotification = true)
    {
        var errorMessage = "An error occurred. Please try again later or contact support.";
        if (!string.IsNullOrEmpty(response.ErrorCode))
        {
            errorMessage = $"{errorMessage}\n\nError code: {response.ErrorCode}";
        }
        if (!string.IsNullOrEmpty(response.Message))
        {
            errorMessage = $"{errorMessage}\nMessage: {response.Message}";
        }
        if (!string.IsNullOrEmpty(response.TraceId))
        {
            // With no error code, the blank line that would have come before "Error code" is added
            // before "Trace ID" instead, so the details stay separated from the generic sentence.
            if (string.IsNullOrEmpty(response.ErrorCode))
            {
                errorMessage += "\n";
            }
            errorMessage = $"{errorMessage}\nTrace ID: {response.TraceId}";
        }

        bool isWarning = false;
        // This specific application error replaces the whole text, dropping the code and trace
        // details, and is shown as a warning instead of an error.
        if (response?.AppErrorCode == "RevenueDeviceNotLinkedToInLane")
        {
            errorMessage = "This command cannot be executed because revenue device settings are missing or incorrect. Please update the Locations Settings or contact support for assistance.";
            isWarning = true;
        }

        if (showErrorNotification)
        {
            if (isWarning)
            {
                _wpfNotifications.Warning(errorMessage);
            }
            else
            {
                _wpfNotifications.Error(errorMessage);
            }
        }
        // The message is logged even when the notification is suppressed. In the warning case the
        // logged text is the replacement sentence.
        _logger.LogError(errorMessage);
    }
}
