// Stand-in for the libthemes theme library's FavoriteDragDropBehavior (reorders the items of the list
// it is attached to by drag and drop): written from this program's callers
// (LocalPlayer's FavoriteDragDropBehavior_OnDropInitiated).
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace libthemes.Interactivity
{
    public class FavoriteDragDropBehavior : Behavior
    {
        private static readonly string Format = typeof(FavoriteDragDropBehavior).FullName;
        private Point _start;
        private object _dragItem;

        public event EventHandler DropInitiated;

        protected override void OnAttached()
        {
            AssociatedObject.AllowDrop = true;
            AssociatedObject.PreviewMouseLeftButtonDown += OnMouseDown;
            AssociatedObject.PreviewMouseMove += OnMouseMove;
            AssociatedObject.DragOver += OnDragOver;
            AssociatedObject.Drop += OnDrop;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseLeftButtonDown -= OnMouseDown;
            AssociatedObject.PreviewMouseMove -= OnMouseMove;
            AssociatedObject.DragOver -= OnDragOver;
            AssociatedObject.Drop -= OnDrop;
        }

        private object ItemAt(object source)
        {
            ItemsControl items = AssociatedObject as ItemsControl;
            DependencyObject element = source as DependencyObject;
            if (items == null || element == null)
                return null;
            DependencyObject container = ItemsControl.ContainerFromElement(items, element);
            return container == null ? null : items.ItemContainerGenerator.ItemFromContainer(container);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _start = e.GetPosition(null);
            _dragItem = ItemAt(e.OriginalSource);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(null) - _start;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            object item = _dragItem;
            _dragItem = null;
            DragDrop.DoDragDrop(AssociatedObject, new DataObject(Format, item), DragDropEffects.Move);
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(Format))
                return;
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(Format))
                return;
            e.Handled = true;
            object item = e.Data.GetData(Format);
            object target = ItemAt(e.OriginalSource);
            ItemsControl items = AssociatedObject as ItemsControl;
            // A list bound through a collection view is reordered in the view's source.
            IList list = items == null ? null : (items.ItemsSource as ICollectionView)?.SourceCollection as IList ?? items.ItemsSource as IList;
            if (list == null || target == null || ReferenceEquals(item, target) || !list.Contains(item))
                return;
            int index = list.IndexOf(target);
            list.Remove(item);
            list.Insert(index, item);
            DropInitiated?.Invoke(this, EventArgs.Empty);
        }
    }
}
