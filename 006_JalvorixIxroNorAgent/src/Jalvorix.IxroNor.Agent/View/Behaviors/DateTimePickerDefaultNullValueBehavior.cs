/*
 * When a Telerik RadDateTimePicker first loads with no selected value, this empties the text of
 * its PART_DateTimeInput template part. Nothing happens if that part is missing or is not a
 * RadWatermarkTextBox. The handler removes itself, so only the first load is handled.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Behaviors
{
    public class DateTimePickerDefaultNullValueBehavior : Behavior<RadDateTimePicker>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += OnAssociatedObjectLoaded;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            if (!this.AssociatedObject.SelectedValue.HasValue)
            {
                var textBox = this.AssociatedObject.Template.FindName("PART_DateTimeInput", this.AssociatedObject) as RadWatermarkTextBox;

                if (textBox != null)
                {
                    textBox.Text = string.Empty;
                }
            }

            this.AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
        }
    }
}
