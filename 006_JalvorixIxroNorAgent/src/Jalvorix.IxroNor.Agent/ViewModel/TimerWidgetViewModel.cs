/*
 * Shows elapsed time for an agent state as mm:ss, colouring it green, then orange past OkSeconds,
 * then red past WarningSeconds. StartTimerCommand fixes the start point, attaches the tick handler
 * and starts a 200 ms System.Timers.Timer; StopTimerCommand detaches the handler and stops the
 * timer. TimerKind selects which of IsInCall, IsInQueue and IsWrapup is true. Ticks arrive on a
 * timer thread rather than the UI thread.
 */
using Jalvorix.IxroNor.Agent.Helpers;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model.Enums;

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class TimerWidgetViewModel : ViewModelBase
    {
        readonly Brush _green = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#13D113"));
        readonly Brush _orange = new SolidColorBrush(Colors.DarkOrange);
        readonly Brush _red = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5E61"));
        /// <summary>
        /// Fires every 200 ms, so the shown second changes at most a fifth of a second late.
        /// </summary>
        readonly System.Timers.Timer _ticker = new System.Timers.Timer(200);
        private DateTime _startTime;


        private System.Windows.Media.Brush _foreground;
        public System.Windows.Media.Brush Foreground
        {
            get
            {
                return _foreground;
            }
            set
            {
                _foreground = value; 
                this.OnPropertyChanged("Foreground");
            }
        }

        public int OkSeconds { get; set; }
        public int WarningSeconds { get; set; }

        private ImageSource _icon = null;
        public ImageSource Icon { 
            get { return _icon; } 
            set { 
                _icon = value; 
                this.OnPropertyChanged("Icon"); 
            }
        }

        string _tooltip = "";
        public string ToolTip { 
            get { 
                return _tooltip; 
            } 
            set { 
                _tooltip = value; 
                this.OnPropertyChanged("ToolTip"); 
            }
        }

        string _timer = "00:00";
        private TimerKind _timerKind;

        public string Timer { 
            get { 
                return _timer; 
            } 
            set { 
                _timer = value; 
                this.OnPropertyChanged("Timer");
            } 
        }

        /// <summary>
        /// The setter raises only the three flag properties, not TimerKind itself.
        /// </summary>
        public TimerKind TimerKind
        {
            get => _timerKind;
            set { _timerKind = value;
                OnPropertyChanged(nameof(IsInCall));
                OnPropertyChanged(nameof(IsInQueue));
                OnPropertyChanged(nameof(IsWrapup));
            }
        }

        public bool IsInCall => TimerKind == TimerKind.OnCall;
        public bool IsInQueue => TimerKind == TimerKind.OnQueue;
        public bool IsWrapup => TimerKind == TimerKind.OnWrapup;


        /// <summary>
        /// Starts green; the field is set directly and the change raised by hand.
        /// </summary>
        public TimerWidgetViewModel()
        {
            this._foreground = _green;
            this.OnPropertyChanged("Foreground");
        }


        public ICommand StartTimerCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand<int?>((start) =>
                {
                    var _now = DateTime.Now;
                    // start lets the display resume an existing count: with start 90 the start
                    // point is 90 s ago, so the first tick shows "01:30"; null starts from zero.
                    _startTime = (start == null)? _now : _now.AddSeconds(-start.Value);
                    this.Foreground = _green;
                    // The handler is added on every start; on stop, a new delegate for the same
                    // method on the same instance compares equal, so it removes one subscription.
                    _ticker.Elapsed += new System.Timers.ElapsedEventHandler(TimerTick);
                    Task.Run(() => _ticker.Start()).LogExceptions();
                });
            }
        }

        public ICommand StopTimerCommand
        {
            get
            {
                return new ErrorHandlingDelegateCommand(() =>
                {
                    // Stopping a timer that is not running returns here without touching the
                    // handler.
                    if (!_ticker.Enabled) 
                        return;
                    _ticker.Elapsed -= new System.Timers.ElapsedEventHandler(TimerTick);
                    _ticker.Stop();
                });
            }
        }

        private void TimerTick(Object sender, EventArgs e)
        {
            // Truncates toward zero, and the thresholds use strict greater-than: with OkSeconds
            // 30, orange first shows at 31 s. The red check runs second, so red wins once both
            // limits are passed.
            var _elapsedSeconds = (int)((DateTime.Now - _startTime).TotalSeconds);
            if (_elapsedSeconds > this.OkSeconds && this.Foreground != _orange)
                this.Foreground = _orange;
            if (_elapsedSeconds > this.WarningSeconds && this.Foreground != _red)
                this.Foreground = _red;
            // Each part is padded to two digits, and minutes keep growing past 59, so 3725 s shows
            // "62:05".
            Timer = $"{_elapsedSeconds / 60:00}:{_elapsedSeconds % 60:00}";
            OnPropertyChanged("IsInCall");
            OnPropertyChanged("IsInQueue");
            OnPropertyChanged("IsWrapup");
        }

    }
}
