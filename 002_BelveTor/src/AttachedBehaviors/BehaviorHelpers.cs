/*
 * Three WPF interactivity behaviors that can be attached to elements. Collapsible keeps a
 * ScaleTransform in the element's LayoutTransform and animates its ScaleY between 0 and 1 when
 * Expanded changes. EnsureSelectedItemVisibility scrolls a ListBox to its selected item after each
 * selection change. DebugToolTip opens a private ToolTip with Content while the pointer is over
 * the element and Control is held. It re-checks that condition on the element's mouse enter and
 * leave and, from Loaded until Unloaded, on the host window's preview key events, all wired
 * through weak event managers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BelveTor.AttachedBehaviors
{
    public class Collapsible : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Both animations are static, so every Collapsible shares the same two instances and the
        /// same 0.2 second length.
        /// </summary>
        private static readonly Duration duration = new Duration(System.TimeSpan.FromSeconds(0.2));
        /// <summary>
        /// HoldEnd keeps ScaleY at the target value once the animation ends, so the element stays
        /// expanded or collapsed instead of snapping back to its base value.
        /// </summary>
        private static readonly DoubleAnimation expandAnimation = new DoubleAnimation(1, duration, FillBehavior.HoldEnd);
        private static readonly DoubleAnimation collapseAnimation = new DoubleAnimation(0, duration, FillBehavior.HoldEnd);

        public static readonly DependencyProperty ExpandedProperty = DependencyProperty.RegisterAttached("Expanded", typeof(bool), typeof(Collapsible),
            new UIPropertyMetadata(false, new PropertyChangedCallback(OnCollapsedChanged)));

        public bool Expanded
        {
            get { return (bool)GetValue(ExpandedProperty); }
            set { SetValue(ExpandedProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject != null)
            {
                // Starts at the height that matches the current value of Expanded. Any
                // LayoutTransform the element already had is replaced.
                ScaleTransform transform = new ScaleTransform();
                // Because this is a LayoutTransform, a ScaleY of 0 makes the element take no
                // height in layout, not just draw nothing.
                transform.ScaleY = Expanded ? 1 : 0;
                AssociatedObject.LayoutTransform = transform;
            }
        }

        private static void OnCollapsedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
                return;

            Collapsible collapsible = obj as Collapsible;
            if (collapsible != null)
            {
                FrameworkElement element = collapsible.AssociatedObject;
                if (element != null)
                {
                    // If something later replaced LayoutTransform with a different transform type,
                    // changes to Expanded are ignored.
                    ScaleTransform transform = element.LayoutTransform as ScaleTransform;
                    if (transform != null)
                    {
                        // The animation starts from the current animated ScaleY, so reversing
                        // halfway through continues from the partial scale.
                        transform.BeginAnimation(ScaleTransform.ScaleYProperty, (bool)e.NewValue ? expandAnimation : collapseAnimation);
                    }
                }
            }
        }
    }

    public class EnsureSelectedItemVisibility : Behavior<ListBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            if(AssociatedObject != null)
            {
                // Subscribed with a strong handler, so OnDetaching must remove it.
                AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
            }
        }

        void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs after every selection change, including one made from code, so the ListBox
            // always scrolls to show the new selection.
            AssociatedObject.ScrollIntoView(AssociatedObject.SelectedItem);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if(AssociatedObject != null)
            {
                AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
            }
        }
    }

    public class DebugToolTip : Behavior<FrameworkElement>
    {
        public const ModifierKeys DebugKey = ModifierKeys.Control;

        public static readonly DependencyProperty ContentProperty = DependencyProperty.RegisterAttached(
            "Content", typeof(object), typeof(DebugToolTip), new UIPropertyMetadata(null, OnContentChanged));

        /// <summary>
        /// One ToolTip per behavior instance; OnContentChanged copies each new Content value into
        /// it.
        /// </summary>
        private ToolTip _ToolTip = new ToolTip();

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Makes Cleanup run its handler removal at most once.
        /// </summary>
        private bool _isCleaningUp;

        private static void OnContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DebugToolTip debugToolTip = obj as DebugToolTip;

            if (debugToolTip != null)
            {
                debugToolTip._ToolTip.Content = e.NewValue;
            }
        }


        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject != null)
            {
                // Weak handlers mean these subscriptions alone do not keep the behavior alive
                // through the element.
                WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(AssociatedObject, "Loaded", AssociatedObject_Loaded);
                WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(AssociatedObject, "Unloaded", AssociatedObject_Unloaded);
                WeakEventManager<FrameworkElement, MouseEventArgs>.AddHandler(AssociatedObject, "MouseEnter", AssociatedObject_MouseEnter);
                WeakEventManager<FrameworkElement, MouseEventArgs>.AddHandler(AssociatedObject, "MouseLeave", AssociatedObject_MouseLeave);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Cleanup will take a long time while we wait for AssociatedObject to be Unloaded
            // Instead... do it manually
            if (AssociatedObject != null)
            {
                // Called directly with null event arguments, which the handler never reads, to
                // drop the window key handlers and close the tooltip right away.
                AssociatedObject_Unloaded(this, null);
                Cleanup();
            }
        }

        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject != null)
            {
                // The window is looked up at Loaded because the element may not be in one earlier;
                // with no window, only mouse enter and leave update the tooltip.
                Window window = Window.GetWindow(AssociatedObject);
                if (window != null)
                {
                    // Window-level preview key events let pressing or releasing a key re-check the
                    // tooltip while the pointer stays still over the element.
                    WeakEventManager<Window, KeyEventArgs>.AddHandler(window, "PreviewKeyDown", PreviewKeyDown);
                    WeakEventManager<Window, KeyEventArgs>.AddHandler(window, "PreviewKeyUp", PreviewKeyUp);
                }
            }
        }

        void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject != null)
            {
                var window = Window.GetWindow(AssociatedObject);
                if (window != null)
                {
                    WeakEventManager<Window, KeyEventArgs>.RemoveHandler(window, "PreviewKeyDown", PreviewKeyDown);
                    WeakEventManager<Window, KeyEventArgs>.RemoveHandler(window, "PreviewKeyUp", PreviewKeyUp);
                }

                // Closes the tooltip so it does not stay open after the element leaves the tree.
                _ToolTip.IsOpen = false;
            }
        }

        private void Cleanup()
        {
            if (_isCleaningUp)
                return;

            _isCleaningUp = true;

            WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(AssociatedObject, "Loaded", AssociatedObject_Loaded);
            WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(AssociatedObject, "Unloaded", AssociatedObject_Unloaded);
            WeakEventManager<FrameworkElement, MouseEventArgs>.RemoveHandler(AssociatedObject, "MouseEnter", AssociatedObject_MouseEnter);
            WeakEventManager<FrameworkElement, MouseEventArgs>.RemoveHandler(AssociatedObject, "MouseLeave", AssociatedObject_MouseLeave);
        }

        void AssociatedObject_MouseEnter(object sender, MouseEventArgs e)
        {
            UpdateVisibility();
        }

        void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateVisibility();
        }

        void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateVisibility();
        }

        void PreviewKeyUp(object sender, KeyEventArgs e)
        {
            UpdateVisibility();
        }

        void UpdateVisibility()
        {
            if (AssociatedObject != null)
            {
                // For example, Content set, pointer over the element and Control held gives true
                // and opens the tooltip; moving the pointer away fires MouseLeave, IsMouseOver is
                // false and it closes.
                _ToolTip.IsOpen = Content != null && AssociatedObject.IsMouseOver && Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
            }
        }
    }
}
