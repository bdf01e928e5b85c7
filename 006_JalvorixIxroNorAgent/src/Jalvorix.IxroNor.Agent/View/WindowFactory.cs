/*
 * Factory that opens the accepted call window. It builds the view model from its injected
 * services, a typed logger, the resolved location arguments and the call, then loads it and shows
 * the window. Every call creates a new view model and a new window.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Utils;
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.View;

public class WindowFactory : IWindowFactory
{
    private readonly ILocationIncidentWindowStateProvider _locationIncidentStateProvider;
    private readonly IWpfNotificationsService _notificationService;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILoggerFactory _loggerFactory;

    public WindowFactory(
        ILocationIncidentWindowStateProvider locationIncidentStateProvider,
        IWpfNotificationsService notificationService,
        IEventAggregator eventAggregator,
        ILoggerFactory loggerFactory
    )
    {
        _locationIncidentStateProvider = locationIncidentStateProvider;
        _notificationService = notificationService;
        _eventAggregator = eventAggregator;
        _loggerFactory = loggerFactory;
    }

    public void CreateAndShowAcceptedCallWindow(ResolvedLocationEventArgs resolvedLocationEventArgs, Call call)
    {
        // Each view model gets its own logger, created from the shared logger factory.
        var viewModel = new AcceptedCallWindowViewModel(
            _locationIncidentStateProvider,
            _notificationService,
            _eventAggregator,
            _loggerFactory.CreateLogger<AcceptedCallWindowViewModel>(),
            resolvedLocationEventArgs,
            call);
        // Load runs before the window is constructed, so loading is done before the window
        // receives the view model.
        viewModel.Load();

        var window = new AcceptedCallWindow(viewModel);
        window.ShowActivated();
    }
}
