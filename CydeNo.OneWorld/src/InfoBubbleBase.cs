/*
 * Base control for info bubbles that hosts one swappable content element inside a private Grid and
 * manages interactivity behaviors on itself. Assigning BubbleContent, in code or as the XAML
 * child, runs the change callback, which swaps the element in the Grid and then calls the virtual
 * unload and load hooks that subclasses can override. Behaviors go through
 * Interaction.GetBehaviors, and the attach and detach helpers check membership first so the same
 * behavior is not added or removed twice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Markup;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Lets a child written inside the element in XAML become BubbleContent rather than replacing
    /// Content, which holds the Grid.
    /// </summary>
    [ContentProperty("BubbleContent")]
    public class InfoBubbleBase : UserControl
    {
        public static readonly DependencyProperty BubbleContentProperty =
            DependencyProperty.Register("BubbleContent", typeof(UIElement), typeof(InfoBubbleBase),
                                        new PropertyMetadata(OnBubbleContentChanged));

        private readonly Grid rootContent;

        public InfoBubbleBase()
        {
            // The Grid stays as Content; bubble content is added to and removed from its children.
            rootContent = new Grid();
            Content = rootContent;
        }

        public Grid RootContent
        {
            get
            {
                return rootContent;
            }
        }

        public UIElement BubbleContent
        {
            get { return (UIElement)GetValue(BubbleContentProperty); }
            set { SetValue(BubbleContentProperty, value); }
        }

        public virtual void AttachBehavior(Behavior<InfoBubbleBase> behavior)
        {
            if (!Interaction.GetBehaviors(this).Contains(behavior))
            {
                Interaction.GetBehaviors(this).Add(behavior);
                behavior.Attach(this);
            }
        }

        public virtual void DetachBehavior(Behavior<InfoBubbleBase> behavior)
        {
            if (Interaction.GetBehaviors(this).Contains(behavior))
            {
                Interaction.GetBehaviors(this).Remove(behavior);
                // Detach is called only while the behavior still reports an associated object.
                if (((IAttachedObject)behavior).AssociatedObject != null)
                {
                    behavior.Detach();
                }
            }
        }

        public virtual void DetachBehaviors()
        {
            var behaviors = Interaction.GetBehaviors(this);
            foreach (var behavior in behaviors)
            {
                behavior.Detach();
            }
        }

        protected virtual void OnContentUnloaded(UIElement value)
        {
        }
        
        protected virtual void OnContentLoaded(UIElement value)
        {
        }

        private static void OnBubbleContentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var ib = (InfoBubbleBase) sender;
            var oldElement = args.OldValue as UIElement;
            if (oldElement != null)
            {
                // Removal happens before the unload hook, and addition before the load hook, so
                // overrides see the element already out of or in the Grid.
                ib.rootContent.Children.Remove(oldElement);
                ib.OnContentUnloaded(oldElement);
            }
            var newElement = args.NewValue as UIElement;
            if (newElement != null)
            {
                ib.rootContent.Children.Add(newElement);
                ib.OnContentLoaded(newElement);
            }
        }
    }
}
