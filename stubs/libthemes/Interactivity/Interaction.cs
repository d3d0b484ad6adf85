// Stand-in for the libthemes theme library's behaviour attachment (Interaction.Behavior and the
// Behavior base): written so the drag-drop behaviours this program's handlers imply can be attached in XAML.
using System.Windows;

namespace libthemes.Interactivity
{
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorProperty =
            DependencyProperty.RegisterAttached("Behavior", typeof(Behavior), typeof(Interaction),
                new PropertyMetadata(null, OnBehaviorChanged));

        public static Behavior GetBehavior(DependencyObject element)
        {
            return (Behavior)element.GetValue(BehaviorProperty);
        }

        public static void SetBehavior(DependencyObject element, Behavior value)
        {
            element.SetValue(BehaviorProperty, value);
        }

        private static void OnBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Behavior oldBehavior = e.OldValue as Behavior;
            if (oldBehavior != null)
                oldBehavior.Detach();
            Behavior newBehavior = e.NewValue as Behavior;
            UIElement element = d as UIElement;
            if (newBehavior != null && element != null)
                newBehavior.Attach(element);
        }
    }

    public abstract class Behavior
    {
        protected UIElement AssociatedObject { get; private set; }

        internal void Attach(UIElement element)
        {
            AssociatedObject = element;
            OnAttached();
        }

        internal void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected abstract void OnAttached();

        protected abstract void OnDetaching();
    }
}
