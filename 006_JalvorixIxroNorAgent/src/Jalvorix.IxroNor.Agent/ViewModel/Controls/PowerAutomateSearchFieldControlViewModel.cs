/*
 * Search form tied to one integration fixed at construction, whose Name is shown as the label.
 * SearchCommand clears earlier results and errors, raises ResultKeyValues and
 * ResultKeyValuesEnabled so the view drops old values, then publishes a search request carrying
 * the integration's Code, the typed text and a fresh callback id, and sets IsSearching.
 */
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;

#nullable enable

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class PowerAutomateSearchFieldControlViewModel : PowerAutomateBaseSearchViewModel, IDisposable
    {

        private readonly PowerAutomateIntegration _powerAutomateIntegration;

        public string Label => Field.Name;

        public PowerAutomateIntegration Field => _powerAutomateIntegration;

        public PowerAutomateSearchFieldControlViewModel(IEventAggregator eventAggregator, PowerAutomateIntegration powerAutomateIntegration, ILogger logger) : base(eventAggregator, logger)
        {
            _powerAutomateIntegration = powerAutomateIntegration;
        }

        /// <summary>
        /// Uses Prism's DelegateCommand directly rather than ErrorHandlingDelegateCommand, and
        /// builds a new command object on every read of the property.
        /// </summary>
        public ICommand SearchCommand { get { return new DelegateCommand(() =>
        {
            _lastCallbackId = Guid.NewGuid().ToString();
            _keyValuePairs?.Clear();
            IsError = false;
            ErrorMessage = string.Empty;
            ResultText = string.Empty;
            OnPropertyChanged(nameof(ResultKeyValues));
            OnPropertyChanged(nameof(ResultKeyValuesEnabled));
            _eventAggregator.GetEvent<Jalvorix.IxroNor.Agent.Model.Events.PowerAutomateSearchRequestEvent>().Publish(new Jalvorix.IxroNor.Agent.Model.Events.PowerAutomateSearchRequest() { Code = Field.Code,SearchText= SearchText ,CallbackId = _lastCallbackId });
            IsSearching = true;
        });
            }
        }

        /// <summary>
        /// Defers entirely to the base class disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
