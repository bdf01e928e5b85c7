/*
 * Drives a borderless ticker window that spans the primary screen's width and sits at its top or
 * bottom edge. Initialize must run first, because it sizes and places the window and sets the
 * scroll Duration from the ticker settings. Minimizing hides the window and starts a delay, after
 * which the window shows again. UpdateNotificationText replaces the text and cancels any pending
 * reshow, so the window then stays hidden until something else shows it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.View;

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class NotificationsWindowViewModel : ViewModelBase
    {
        private NotificationsWindow _bindedView;
        private Task _reopenTask;
        /// <summary>
        /// MinimizeCommandHandler creates this token source and _reopenTask, and
        /// UpdateNotificationText uses them to cancel a pending reshow.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private TickerSettings _tickerSettings;

        private readonly string upArrow = '↑'.ToString();
        private readonly string downArrow = '↓'.ToString();

        private bool _isPositionTop = true;
        private string _notificationText = string.Empty;
        private string _notificationLabel = string.Empty;
        private Duration _duration;

	    public override ICommand MinimizeCommand => new ErrorHandlingDelegateCommand(() => MinimizeCommandHandler());

        public ICommand ChangePositionCommand => new ErrorHandlingDelegateCommand(() => ChangePositionCommandHandler());

        /// <summary>
        /// Setting the position also notifies ChangePositionLabel, because that label is derived
        /// from it.
        /// </summary>
        public bool IsPositionTop 
        {
            get => _isPositionTop;
            set
            {
                _isPositionTop = value;
                OnPropertyChanged(nameof(IsPositionTop));
                OnPropertyChanged(nameof(ChangePositionLabel));
            }
        }

        /// <summary>
        /// The arrow points where the window would move next: down while at the top, up while at
        /// the bottom.
        /// </summary>
        public string ChangePositionLabel => _isPositionTop ? downArrow : upArrow;

        public string NotificationText 
        {
            get => _notificationText;
            set
            {
                _notificationText = value;
                OnPropertyChanged(nameof(NotificationText));
            }
        }

        public string NotificationLabel
        {
            get => _notificationLabel;
            set
            {
                _notificationLabel = value;
                OnPropertyChanged(nameof(NotificationLabel));
            }
        }

        public Duration Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                OnPropertyChanged(nameof(Duration));
            }
        }

        public NotificationsWindowViewModel() { }

        public void Initialize(NotificationsWindow bindedView, TickerSettings tickerSettings)
        {
            _bindedView = bindedView;
            _bindedView.WindowStartupLocation = WindowStartupLocation.Manual;
            _bindedView.Left = 0;
            _bindedView.Top = 0;
            _bindedView.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            _bindedView.WindowStyle = WindowStyle.None;
            _bindedView.ResizeMode = ResizeMode.NoResize;
            _bindedView.ShowInTaskbar = false;
            _tickerSettings = tickerSettings;
            // Speed is read as seconds; for example, a Speed of 20 gives a Duration of 20 seconds.
            Duration = TimeSpan.FromSeconds(_tickerSettings.Speed);
        }

        /// <summary>
        /// Hides the window and waits HideInterval seconds, or 30 when the settings lookup yields
        /// null, before showing it again. Cancelling the token ends the wait with an exception that
        /// the catch absorbs, leaving the window hidden.
        /// </summary>
        private async void MinimizeCommandHandler()
        {
            _bindedView?.Hide();

	        using (_cancellationTokenSource = new CancellationTokenSource())
	        {
                _reopenTask = Task.Delay(TimeSpan.FromSeconds(_tickerSettings?.HideInterval ?? 30), _cancellationTokenSource.Token);

			    try
                {
                    await _reopenTask;
                    // Covers a cancel that comes after the delay has finished but before the show,
                    // so the window is kept hidden in that case too.
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    _bindedView?.Show();
                }
                catch (Exception e) {}
            }
        }

        private void ChangePositionCommandHandler()
        {
            // Toggles between top and bottom. The bottom position is the working area height minus
            // 40; for example, a 1040-pixel working area gives Top = 1000.
            IsPositionTop = !IsPositionTop;
                
            if (_bindedView != null)
                _bindedView.Top = IsPositionTop
                    ? 0
                    : System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - 40;
        }

        public void UpdateNotificationText(string text, bool isGlobal)
        {
            // A reopen is cancelled only while its delay is still pending; once the delay has
            // completed, the token source is left alone.
            if (_reopenTask != null && !_reopenTask.IsCompleted && _cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }
			
            NotificationText = text;
            // When isGlobal is true the text is labelled "Call Center:", and when it is false it
            // is labelled "Location:".
            NotificationLabel = isGlobal ? "Call Center:" : "Location:";
        }
    }
}
