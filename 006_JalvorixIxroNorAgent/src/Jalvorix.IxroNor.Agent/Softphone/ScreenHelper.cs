/*
 * Returns the Windows Forms screen that contains the given WPF window, found through the window's
 * native handle.
 */
using System.Windows;
using System.Windows.Interop;
using Screen = System.Windows.Forms.Screen;

namespace Jalvorix.IxroNor.Agent.Softphone
{
    public class ScreenHelper
    {
        public static Screen GetScreenFrom(Window window)
        {
            var hwndSource = new WindowInteropHelper(window);
            var screen = Screen.FromHandle(hwndSource.Handle);
            return screen;
        }
    }
}
