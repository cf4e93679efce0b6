/*
 * Templated control that exposes icon geometry and size properties for its template and reports
 * taps as a secondary action. The default style is looked up by this type. OnApplyTemplate finds
 * the LayoutRoot panel in the applied template and hooks its Tap event, and each tap then raises
 * SecondaryActionTap with empty arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Declares that templates are expected to supply a Panel named LayoutRoot; without it no tap
    /// is reported.
    /// </summary>
    [TemplatePart(Name = PanelRootKey, Type = typeof(Panel))]
    public class SecondaryActionPath : ContentControl, ISecondaryAction
    {
        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register(
            "IconWidth", typeof (double), typeof (SecondaryActionPath), null);

        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register(
            "IconHeight", typeof (double), typeof (SecondaryActionPath), null);

        public static readonly DependencyProperty IconPathProperty = DependencyProperty.Register(
            "IconPath", typeof (Geometry), typeof (SecondaryActionPath), null);

        private const string PanelRootKey = "LayoutRoot";

        private Panel panel;

        public SecondaryActionPath()
        {
            DefaultStyleKey = typeof (SecondaryActionPath);
        }
        #region ISecondaryAction implementation

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event SecondaryActionTapEventHandler SecondaryActionTap = (param0, param1) => { };
        #endregion

        public double IconWidth
        {
            get { return (double) GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public double IconHeight
        {
            get { return (double) GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        public Geometry IconPath
        {
            get { return (Geometry) GetValue(IconPathProperty); }
            set { SetValue(IconPathProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            panel = GetTemplateChild(PanelRootKey) as Panel;
            // A template lacking the panel leaves taps unhandled rather than failing.
            if (panel != null)
            {
                panel.Tap += OnPanelTap;
            }
        }

        private void OnPanelTap(object sender, GestureEventArgs e)
        {
            SecondaryActionTap(this, new SecondaryActionTapEventArgs());
        }
    }
}
