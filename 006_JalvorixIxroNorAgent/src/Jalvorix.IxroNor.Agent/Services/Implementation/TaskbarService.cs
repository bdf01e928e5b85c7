/*
 * Sets up the tray icon declared in application resources under "NotifyIcon". The constructor
 * fetches it and binds it to the view model. Start then loads a per-domain icon, sets a
 * name-and-version tooltip and makes double-click show the main window.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Extensions.Logging;
using System;
using System.Drawing;
using System.Windows;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class TaskbarService : ITaskbarService
    {
        private readonly NotifyIconViewModel _model;
        private readonly ILogger<TaskbarService> _logger;
        private readonly TaskbarIcon _taskbarIcon;
        private readonly IApplicationInfoProvider _appInfoProvider;

        public TaskbarService(NotifyIconViewModel model, ILogger<TaskbarService> logger, IApplicationInfoProvider appInfoProvider)
        {
            _model = model;
            _logger = logger;
            // Requires Application.Current and its resources to be loaded before this service is
            // constructed.
            _taskbarIcon = (TaskbarIcon)(Application.Current.FindResource("NotifyIcon") ?? throw new NullReferenceException("Taskbar Icon not found"));
            _taskbarIcon.DataContext = _model;
            _appInfoProvider = appInfoProvider;
        }

        public void Start()
        {
            // The domain selects the icon folder, for example Domain "x" loads
            // Resources/Customers/x/systray32x32.ico from this assembly.
            var iconPath = new Uri($"pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Customers/{_appInfoProvider.Domain}/systray32x32.ico");

            var stream = System.Windows.Application.GetResourceStream(iconPath)?.Stream;
            // Without a stream, Start returns before setting the icon, tooltip or double-click
            // command.
            if (stream == null) return;
            _taskbarIcon.Icon = new Icon(stream);
            _taskbarIcon.ToolTipText = $"{_appInfoProvider.AppName} {_appInfoProvider.Version}";
            _taskbarIcon.DoubleClickCommand = new ErrorHandlingDelegateCommand(() => Application.Current.MainWindow?.ShowActivated());
        }
    }
}
