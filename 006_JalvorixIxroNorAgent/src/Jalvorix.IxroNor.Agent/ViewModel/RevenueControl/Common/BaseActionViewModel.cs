/*
 * Base view model for revenue-control action screens that send a command to the revenue-control
 * client and show its outcome. Subclasses supply the command parameters, a display name and the
 * ApplyCommand. ApplyCommandWithLoading wraps their work so that IsLoading is on for the whole
 * run. The ExecuteCommand helpers fill in parameters and a name the caller leaves out, then pass
 * the call to the inherited request logic. Validation runs through IDataErrorInfo: the per-field
 * indexer, ValidateProps and GetErrors together produce Error and HasErrors, and
 * IsValidationEnabled can turn HasErrors off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Rest;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.AmanoOne;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Common
{
    public abstract class BaseActionViewModel : BaseRevenueControlRequestViewModel, IRevenueControlActionViewModel, IDataErrorInfo
    {
        public BaseActionViewModel(IRevenueControlClient revenueControlClient, RevenueControlSettings revenueControlSettings, 
            IWpfNotificationsService wpfNotifications, ILogger logger) : base(revenueControlClient, revenueControlSettings, wpfNotifications, logger)
        {
        }

        public abstract IRevenueControlCommandParams GetRevenueControlCommandParams();

        public abstract string CommandDisplayName { get; }

        /// <summary>
        /// Set by the host screen. BackCommand does nothing while this is null.
        /// </summary>
        public Action? BackCommandAction { get; set; }

        public bool IsValidationEnabled { get; set; } = true;

        /// <summary>
        /// A new command is built on each get, so any binding gets its own instance.
        /// </summary>
        public ICommand BackCommand => new ErrorHandlingDelegateCommand(() =>
        {
            BackCommandAction?.Invoke();
        });

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            // Also raises IsNotLoading, because that value is derived from the same field and
            // bindings on it would otherwise go stale.
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(IsNotLoading));
            }
        }

        public bool IsNotLoading => !_isLoading;

        /// <summary>
        /// Reports no error for any field by default. Subclasses override it to supply per-field
        /// messages.
        /// </summary>
        public virtual string this[string columnName] => string.Empty;

        public abstract ICommand ApplyCommand { get; }

        /// <summary>
        /// Sets IsLoading on the UI thread before the work starts and clears it in finally, so the
        /// flag resets even if executeMethod throws. The exception still reaches the wrapping
        /// command.
        /// </summary>
        protected ICommand ApplyCommandWithLoading(Func<Task> executeMethod, string? commandDescription = null) =>
            new ErrorHandlingDelegateCommand(new Func<Task>(async () =>
            {
                Application.Current.Dispatcher.Invoke(() => IsLoading = true);
                try
                {
                    await executeMethod();
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() => IsLoading = false);
                }
            }), commandDescription);

        /// <summary>
        /// Same wrapping as the overload above, with a can-execute predicate also passed to the
        /// command.
        /// </summary>
        protected ICommand ApplyCommandWithLoading(Func<Task> executeMethod, Func<bool> canExecuteMethod, 
            string? commandDescription = null) =>
            new ErrorHandlingDelegateCommand(new Func<Task>(async () =>
            {
                Application.Current.Dispatcher.Invoke(() => IsLoading = true);
                try
                {
                    await executeMethod();
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() => IsLoading = false);
                }
            }), canExecuteMethod, commandDescription);


        /// <summary>
        /// Uses the subclass's parameters, and uses CommandDisplayName when no name is given, then
        /// forwards to the inherited overload that takes explicit parameters.
        /// </summary>
        protected async ValueTask<bool> ExecuteCommand<T>(string? commandName = null,
            bool showSuccessNotification = true, bool showErrorNotification = true)
            where T : IRevenueControlCommandRequest
        {
            return await ExecuteCommand<T>(GetRevenueControlCommandParams(),
                commandName: commandName ?? CommandDisplayName,
                showSuccessNotification: showSuccessNotification, 
                showErrorNotification: showErrorNotification);
        }

        protected async ValueTask<TResponse?> ExecuteCommand<T, TResponse>(
            IRevenueControlCommandParams? commandParams = null, bool showSuccessNotification = true,
            string? commandName = null)
            where T : IRevenueControlCommandRequest
            where TResponse : Response
        {
            // The explicit base call is needed. This method has the same signature as the
            // inherited one, so an unqualified call would recurse into itself.
            return await base.ExecuteCommand<T, TResponse>(commandParams ?? GetRevenueControlCommandParams(),
                commandName: commandName ?? CommandDisplayName,
                showSuccessNotification: showSuccessNotification);
        }

        /// <summary>
        /// Requests the discount list for the lot and call ids from the settings. Returns null if
        /// the result is missing or unsuccessful, and also when the result carries no Data.
        /// </summary>
        protected async Task<List<ValidationDiscount>?> GetValidationPriceList()
        {
            var validationDiscountsResult = await _revenueControlClient.GetValidationDiscountsAsync(
                this._revenueControlSettings.LotId, this._revenueControlSettings.CallId);

            if (validationDiscountsResult == null || !validationDiscountsResult.IsSuccessful)
                return null;

            return validationDiscountsResult.Data?.ValidationDiscounts;
        }

        /// <summary>
        /// Joins every non-empty validation message with a bare comma. For example, two messages
        /// "A" and "B" give "A,B", and all-empty messages give an empty string.
        /// </summary>
        public string? Error => GetErrors();

        /// <summary>
        /// False while validation is disabled, even if some messages are non-empty.
        /// </summary>
        public virtual bool HasErrors => IsValidationEnabled && !string.IsNullOrEmpty(Error);

        /// <summary>
        /// Defaults to no messages, so Error is empty and HasErrors is false unless a subclass
        /// overrides this.
        /// </summary>
        public virtual string[] ValidateProps => Array.Empty<string>();

        protected virtual string? GetErrors()
        {
            return string.Join(',', ValidateProps.Where(s => !string.IsNullOrEmpty(s)));
        }
    }
}
