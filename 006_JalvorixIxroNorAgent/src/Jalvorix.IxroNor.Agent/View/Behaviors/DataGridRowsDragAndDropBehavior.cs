/*
 * Lets the user reorder the rows of a WPF DataGrid by dragging one row onto another, while a Popup
 * follows the pointer and shows the dragged item. Pressing the left button records the start point
 * and the row item under it. Moving at least one unit with the button held starts the drag, and
 * releasing moves the dragged item to the index of the row hovered last. Three fields carry this
 * state between the mouse handlers, and ResetDragDrop returns the grid and the popup to normal
 * after each release and on detach.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Jalvorix.IxroNor.Agent.View.Helpers;

namespace Jalvorix.IxroNor.Agent.View.Behaviors
{
    public class DataGridRowsDragAndDropBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// OnMouseMove and ResetDragDrop read the popup directly, so it must be set before the
        /// first drag or release.
        /// </summary>
        public static readonly DependencyProperty PopupControlProperty = DependencyProperty.Register(nameof(PopupControl), typeof(Popup),
          typeof(DataGridRowsDragAndDropBehavior), new PropertyMetadata(default(Popup), OnPopupControlChanged));

        private Point? _clickPosition;
        private bool _isDragging;
        private object? _draggedItem;

        public Popup PopupControl
        {
            get => (Popup)GetValue(PopupControlProperty);
            set => SetValue(PopupControlProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Activate();
        }

        private static void OnPopupControlChanged(DependencyObject depObject, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (!(e.NewValue is Popup))
            {
                throw new ArgumentException("Popup Control should be set", nameof(PopupControl));
            }

            var behavior = (DataGridRowsDragAndDropBehavior)depObject;

            // Activate returns early while the behavior is not attached, so setting the popup
            // before attachment only stores it.
            behavior.Activate();
        }

        private void Activate()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            // The tunneling preview event captures the start point before the grid handles the
            // press itself.
            AssociatedObject.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseMove += OnMouseMove;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _clickPosition = e.GetPosition(AssociatedObject);

            var row = ((UIElement)sender).TryFindFromPoint<DataGridRow>(_clickPosition.Value);

            // A press outside any row clears the start point, so later moves cannot start a drag.
            if (row == null)
            {
                _clickPosition = null;
                _draggedItem = null;
                return;
            }

            _draggedItem = row.Item;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (!_isDragging)
            {
                if (!_clickPosition.HasValue)
                {
                    return;
                }

                var diff = e.GetPosition(AssociatedObject) - _clickPosition.Value;

                // The threshold is one device-independent unit on either axis: a move from (10,10)
                // to (10.5,11) starts the drag because Y changed by 1.
                if (Math.Abs(diff.X) >= 1 || Math.Abs(diff.Y) >= 1)
                {
                    _isDragging = true;
                }
                else
                {
                    return;
                }
            }

            PopupControl.DataContext = _draggedItem;
            if (!PopupControl.IsOpen)
            {
                // The grid stays read-only while the popup is open, so no cell enters edit mode
                // during the drag; ResetDragDrop undoes this.
                AssociatedObject.IsReadOnly = true;
                PopupControl.IsOpen = true;
            }

            var popupSize = new Size(PopupControl.ActualWidth, PopupControl.ActualHeight);
            PopupControl.PlacementRectangle = new Rect(e.GetPosition(AssociatedObject), popupSize);

            var position = e.GetPosition(AssociatedObject);

            var hoveredRow = AssociatedObject.TryFindFromPoint<DataGridRow>(position);

            if (hoveredRow != null)
            {
                // SelectedItem follows the hovered row and serves as the drop target read on
                // release.
                AssociatedObject.SelectedItem = hoveredRow.Item;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging)
            {
                ResetDragDrop();
                return;
            }

            var hoveredItem = AssociatedObject.SelectedItem;

            if (hoveredItem != null && _draggedItem != hoveredItem)
            {
                var items = (IList)AssociatedObject.ItemsSource;
                // The target index is read before the removal. For items A, B, C, dragging A onto
                // C gives index 2; removing A leaves B, C, and the insert yields B, C, A. Dragging
                // C onto A yields C, A, B. ItemsSource must implement IList.
                var itemIndex = items.IndexOf(hoveredItem);

                items.Remove(_draggedItem);
                items.Insert(itemIndex, _draggedItem);

                AssociatedObject.SelectedItem = _draggedItem;
            }

            ResetDragDrop();
        }

        private void ResetDragDrop()
        {
            // _draggedItem is not cleared here; the next press replaces it.
            _isDragging = false;
            _clickPosition = null;
            PopupControl.IsOpen = false;
            AssociatedObject.IsReadOnly = false;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            ResetDragDrop();
            PopupControl = null;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseMove -= OnMouseMove;
        }
    }
}
