/*
 * Info bubble whose progress bar follows its content's visual states. On content load it hooks
 * CurrentStateChanging on every visual state group of the content root, and on unload it unhooks
 * them. The handler marks Bar indeterminate only while entering the state named Loading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CydeNo.OneWorld
{
    public partial class RevGeoBubble : InfoBubbleBase
    {
        public RevGeoBubble()
        {
            InitializeComponent();
        }

        protected override void OnContentLoaded(UIElement value)
        {
            base.OnContentLoaded(value);

            FrameworkElement contentRoot = value as FrameworkElement;

            if (contentRoot != null)
            {
               
                // The as-cast yields null if the groups list is not a
                // Collection<VisualStateGroup>, and then no handler is attached.
                System.Collections.ObjectModel.Collection<VisualStateGroup> vsgs = VisualStateManager.GetVisualStateGroups(contentRoot) as System.Collections.ObjectModel.Collection<VisualStateGroup>;

                if (vsgs != null)
                {
                    foreach (VisualStateGroup vsg in vsgs)
                    {
                        vsg.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(OnVisualStateStateChanging);
                    }
                }
            }
        }

        protected override void OnContentUnloaded(UIElement value)
        {
            base.OnContentUnloaded(value);

            FrameworkElement contentRoot = value as FrameworkElement;

            if (contentRoot != null)
            {
                System.Collections.ObjectModel.Collection<VisualStateGroup> vsgs = VisualStateManager.GetVisualStateGroups(contentRoot) as System.Collections.ObjectModel.Collection<VisualStateGroup>;

                if (vsgs != null)
                {
                    foreach (VisualStateGroup vsg in vsgs)
                    {
                        // The method group here matches the delegate added on load, since both
                        // wrap this same instance method.
                        vsg.CurrentStateChanging -= OnVisualStateStateChanging;
                    }
                }
            }
        }

        void OnVisualStateStateChanging(object sender, VisualStateChangedEventArgs args)
        {
            // Any other new state, for example leaving Loading for a finished state, sets
            // IsIndeterminate back to false.
            Bar.IsIndeterminate = args.NewState.Name == "Loading";
        }
    }
}
