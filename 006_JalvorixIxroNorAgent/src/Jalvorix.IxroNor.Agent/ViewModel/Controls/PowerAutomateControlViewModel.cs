/*
 * Drives a menu of integration buttons and a search form for the integration picked from it.
 * InitializeControls fills the panel of UserControl with one button per integration, and clicking
 * a button closes the menu, opens the form and records the selection. ApplyCommand clears earlier
 * results and publishes a search request through the event aggregator, tagged with a fresh
 * callback id, then marks the control as searching. BackCommand clears results, search text and
 * selection and reopens the menu. UserControl must be set before InitializeControls runs, or no
 * buttons reach the view.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.View.Controls;
#nullable enable

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class PowerAutomateControlViewModel : PowerAutomateBaseSearchViewModel, IDisposable
    {
        /// <summary>
        /// Kept as passed to the constructor; InitializeControls builds one button per entry in
        /// this order.
        /// </summary>
        protected readonly List<PowerAutomateIntegration> _powerAutomateIntegrations;
        /// <summary>
        /// The integration picked from the menu, null until a button is clicked and again after
        /// BackCommand; it is changed directly, so Label needs an explicit change notification each
        /// time it is set.
        /// </summary>
        private PowerAutomateIntegration? _powerAutomateIntegration;
        private bool _isPAMenuOpened;
        private bool _isPAActionFormOpened;

        public PowerAutomateControlViewModel(List<PowerAutomateIntegration> powerAutomateIntegrations, IEventAggregator eventAggregator, ILogger logger)
            : base(eventAggregator, logger)
        {
            _powerAutomateIntegrations = powerAutomateIntegrations;
        }

        public PowerAutomateControl? UserControl { get; set; }


        public bool IsPAMenuOpened
        {
            get
            {
                return _isPAMenuOpened;
            }
            set
            {
                _isPAMenuOpened = value;
                OnPropertyChanged(nameof(IsPAMenuOpened));
            }
        }

        public bool IsPAActionFormOpened
        {
            get
            {
                return _isPAActionFormOpened;
            }
            set
            {
                _isPAActionFormOpened = value;
                OnPropertyChanged(nameof(IsPAActionFormOpened));
            }
        }

        /// <summary>
        /// Each read of these command properties creates a new command object.
        /// </summary>
        public ICommand OpenPAMenuCommand{ get { return new ErrorHandlingDelegateCommand(() => {
                IsPAMenuOpened = true;
            }); } } 

        public ICommand ClosePAMenuCommand { get { return new ErrorHandlingDelegateCommand(() => {
                IsPAMenuOpened = false;
            }); } }

        public ICommand ClosePAActionFormCommand { get { return new ErrorHandlingDelegateCommand(() => {
                IsPAActionFormOpened = false;
            }); }}

        public string? Label => SelectedPowerAutomate?.Name;

        public PowerAutomateIntegration? SelectedPowerAutomate => _powerAutomateIntegration;

        /// <summary>
        /// Returns to the menu state: closes the form, opens the menu, drops the selection and
        /// resets text and error fields, then raises Label and ResultKeyValuesEnabled because
        /// neither has a setter that would notify.
        /// </summary>
        public ICommand BackCommand{ get { return new ErrorHandlingDelegateCommand(() => {
                _keyValuePairs?.Clear();
                IsPAActionFormOpened = false;
                IsPAMenuOpened = true;
                _powerAutomateIntegration = null;
                SearchText = string.Empty;
                ResultText = string.Empty;
                ErrorMessage = string.Empty;
                IsError = false;
                OnPropertyChanged(nameof(Label));
                OnPropertyChanged(nameof(ResultKeyValuesEnabled));

            }); } }

        public ICommand ApplyCommand { get { return new ErrorHandlingDelegateCommand(() =>
        {            
            // A new id for every request, stored on the instance and sent as CallbackId; if
            // nothing is selected, Code is sent as null.
            _lastCallbackId = Guid.NewGuid().ToString();
            _keyValuePairs?.Clear();
            IsError = false;
            ErrorMessage = string.Empty;
            ResultText = string.Empty;
            OnPropertyChanged(nameof(ResultKeyValues));
            OnPropertyChanged(nameof(ResultKeyValuesEnabled));
            _eventAggregator.GetEvent<Jalvorix.IxroNor.Agent.Model.Events.PowerAutomateSearchRequestEvent>().Publish(new Jalvorix.IxroNor.Agent.Model.Events.PowerAutomateSearchRequest() { Code = SelectedPowerAutomate?.Code,SearchText= SearchText, CallbackId = _lastCallbackId });
            IsSearching = true;
        });
            }
        }

        internal void InitializeControls()
        {
            // Clearing first keeps repeated calls from stacking duplicate buttons; with
            // UserControl null, button view models are still created but nothing is cleared or
            // added.
            UserControl?.CommandsWrapPanel.Children.Clear();
            foreach (var powerAutomateIntegration in _powerAutomateIntegrations)
            {
                var _powerAutomateActionButton = new PowerAutomateActionButton();
                // The callback runs when that integration's button is used: it swaps the menu for
                // the form and stores the chosen integration as the current selection.
                _powerAutomateActionButton.DataContext = new PowerAutomateActionButtonViewModel(powerAutomateIntegration, (pai) => { 
                    IsPAMenuOpened = false;
                    IsPAActionFormOpened = true;
                    _powerAutomateIntegration = pai;
                    OnPropertyChanged(nameof(Label));
                }); 
                UserControl?.CommandsWrapPanel.Children.Add(_powerAutomateActionButton);
            }
            
        }

        /// <summary>
        /// Calls the base Dispose(bool) overload with true rather than base.Dispose().
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
        }
    }
}
