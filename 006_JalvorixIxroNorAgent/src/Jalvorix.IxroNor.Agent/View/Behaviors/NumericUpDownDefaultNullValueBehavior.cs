/*
 * Makes a Telerik RadNumericUpDown show an empty value instead of 0 when its
 * DecimalFieldControlViewModel data context starts with a null Value. DataContextChanged records
 * whether the new view model's Value was null, and the first Loaded event acts on that record. If
 * the control shows 0 right after a data context was set and the recorded Value was null, the
 * control's Value is set to null. Both handlers are removed after the first load, so later data
 * context changes are not handled.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using Telerik.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.View.Behaviors
{
    public class NumericUpDownDefaultNullValueBehavior : Behavior<RadNumericUpDown>
    {
        bool _isDataContextJustLoaded = false;
        bool _isValueIsNullOnDataContextInitialized = false;

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.DataContextChanged += OnAssociatedObjectDataContextChanged;
            this.AssociatedObject.Loaded += OnAssociatedObjectLoaded;
        }

        private void OnAssociatedObjectDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataContext = e.NewValue as DecimalFieldControlViewModel;

            _isDataContextJustLoaded = true;
            // A data context of another type records false, so nothing is cleared for it.
            _isValueIsNullOnDataContextInitialized = dataContext != null ? !dataContext.Value.HasValue : false;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            var value = this.AssociatedObject.Value;

            // A view model Value of 0 has HasValue true, so the control keeps showing 0; only a
            // null Value is cleared.
            if (value == default(double) && _isDataContextJustLoaded)
            {
                _isDataContextJustLoaded = false;

                if (this.AssociatedObject.DataContext is DecimalFieldControlViewModel
                    &&
                    _isValueIsNullOnDataContextInitialized)
                {
                    this.AssociatedObject?.Value = null;
                }
            }

            this.AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            this.AssociatedObject.DataContextChanged -= OnAssociatedObjectDataContextChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            this.AssociatedObject.DataContextChanged -= OnAssociatedObjectDataContextChanged;
        }
    }
}
