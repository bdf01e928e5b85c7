/*
 * Replaces a double-click on a WebView2CompositionControl with a single synthesized left MouseDown
 * raised on the same control. Marking the preview event handled stops its tunneling route and
 * keeps ordinary handlers from receiving the bubbling MouseDoubleClick. The new event is then
 * raised with timestamp 0 and the control as its source.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Xaml.Behaviors;
using System.Windows.Input;

namespace Jalvorix.IxroNor.Agent.View.Behaviors
{
    public class SelectWordOnDoubleClickBehavior : Behavior<WebView2CompositionControl>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject != null)
            {
                AssociatedObject.PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
            }

            base.OnDetaching();
        }

        private async void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var webView = AssociatedObject;
            e.Handled = true;
            var mouseDownEvent = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
            {
                RoutedEvent = Mouse.MouseDownEvent,
                Source = webView
            };
            webView.RaiseEvent(mouseDownEvent);
        }
    }
}
