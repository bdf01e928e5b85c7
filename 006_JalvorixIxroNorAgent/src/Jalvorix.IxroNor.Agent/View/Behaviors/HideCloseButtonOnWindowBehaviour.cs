/*
 * Once a WPF window has loaded, this clears the WS_SYSMENU bit from its Win32 window style, which
 * removes the system menu and with it the close button on the title bar. It reads the style
 * through user32 GetWindowLong at index GWL_STYLE and writes the masked value back with
 * SetWindowLong.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Xaml.Behaviors;

namespace Jalvorix.IxroNor.Agent.View.Behaviors
{
    internal class HideCloseButtonOnWindowBehavior : Behavior<Window>
    {
        private const Int32 GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += this.OnLoaded;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.Loaded -= this.OnLoaded;
            base.OnDetaching();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists by the time Loaded fires. The handler stays subscribed, so
            // every Loaded event applies the style again.
            var hwnd = new WindowInteropHelper(this.AssociatedObject).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, value & ~WS_SYSMENU);
        }
    }
}
