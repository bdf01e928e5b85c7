/*
 * Base for view models. It provides property-change plumbing, an error message whose presence
 * drives IsError, and window commands that receive the target Window as their parameter.
 * OnPropertyChanged always raises the event. SetProperty raises it only when the value actually
 * changes. Maximize and Normalize swap two visibility flags so a view can show only the relevant
 * button.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        private string _errorMessage = "";
        private bool _isError;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged();
                // Setting ErrorMessage raises its own notification first and then updates IsError.
                // Empty, null or whitespace-only text clears the error; for example "  " gives
                // false.
                IsError = !string.IsNullOrWhiteSpace(value);
            }
        }
        public bool IsError
        {
            get => _isError;
            set
            {
                _isError = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with the default equality comparer. When the values are equal it leaves the
        /// field untouched, raises nothing, and returns false.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public ICommand ShutdownCommand => new ErrorHandlingDelegateCommand(Application.Current.Shutdown);

        public virtual ICommand CloseCommand => new ErrorHandlingDelegateCommand<Window>(win =>
        {
            // Only hides the window; the window stays open.
            win.Hide();
        });

        public virtual ICommand MinimizeCommand => new ErrorHandlingDelegateCommand<Window>(win =>
        {
            win.WindowState = WindowState.Minimized;
        });

        public virtual ICommand MaximizeCommand => new ErrorHandlingDelegateCommand<Window>(win =>
        {
            win.WindowState = WindowState.Maximized;
            // Swaps the flags so the normalize button shows and the maximize button hides.
            // NormalizeCommand does the reverse.
            NormalizeVisible = true;
            MaximizeVisible = false;
        });

        public virtual ICommand NormalizeCommand => new ErrorHandlingDelegateCommand<Window>(win =>
        {
            win.WindowState = WindowState.Normal;
            NormalizeVisible = false;
            MaximizeVisible = true;
        });

        private bool _maximizeVisible;

        public virtual bool MaximizeVisible
        {
            get => _maximizeVisible;
            set
            {
                _maximizeVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true while MaximizeVisible starts false, matching the state after a maximize.
        /// </summary>
        private bool _normalizeVisible = true;
        public virtual bool NormalizeVisible
        {
            get => _normalizeVisible;
            set
            {
                _normalizeVisible = value;
                OnPropertyChanged();
            }
        }
    }
}
