using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// Represents a teaser template used on the landing page.
    /// </summary>
    [TemplatePart(Name = "DealTermsText", Type = typeof(TextBlock))]
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Panel))]
    [TemplatePart(Name = "DealRedeemText", Type = typeof(TextBlock))]
    public class PageTeaser : Control
    {
        #region Dependency properties
        /// <summary>
        /// Identifies the <see cref="MainText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainTextProperty =
            DependencyProperty.Register("MainText", typeof(string), typeof(PageTeaser), null);

        /// <summary>
        /// Identifies the <see cref="CampaignTitle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CampaignTitleProperty =
            DependencyProperty.Register("CampaignTitle", typeof(string), typeof(PageTeaser), null);

        /// <summary>
        /// Identifies the <see cref="ImageUri"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageUriProperty =
            DependencyProperty.Register("ImageUri", typeof(Uri), typeof(PageTeaser), null);

        /// <summary>
        /// Identifies the <see cref="TermsText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TermsTextProperty =
            DependencyProperty.Register("TermsText", typeof(string), typeof(PageTeaser), new PropertyMetadata(OnTermsTextChanged));

        /// <summary>
        /// Identifies the <see cref="RedeemText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RedeemTextProperty =
            DependencyProperty.Register("RedeemText", typeof(string), typeof(PageTeaser), null);
        #endregion

        /// <summary>
        /// These names must match the TemplatePart attributes and the x:Name values in the control
        /// template.
        /// </summary>
        private const string DealRedeemTextKey = "DealRedeemText";
        private const string DealTermsTextKey = "DealTermsText";
        private const string LayoutRootKey = "LayoutRoot";

        private TextBlock termsBlock;

        /// <summary>
        /// Occurs when the content area of a teaser is tapped.
        /// </summary>
        public event EventHandler TeaserTap = delegate { };

        /// <summary>
        /// Occurs when the the action area of a teaser is tapped.
        /// </summary>
        public event EventHandler ActionTap = delegate { };

        /// <summary>
        /// Initializes an instance of the <see cref="PageTeaser"/> class.
        /// </summary>
        public PageTeaser()
        {
            DefaultStyleKey = typeof(PageTeaser);
        }

        /// <summary>
        /// Gets or sets a value that represents the main text.
        /// </summary>
        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set { SetValue(MainTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents the campaing title.
        /// </summary>
        public string CampaignTitle
        {
            get { return (string)GetValue(CampaignTitleProperty); }
            set { SetValue(CampaignTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets an URI that represents the image.
        /// </summary>
        public Uri ImageUri
        {
            get { return (Uri)GetValue(ImageUriProperty); }
            set { SetValue(ImageUriProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents terms text (e.g Terms and conditions apply).
        /// </summary>
        public string TermsText
        {
            get { return (string)GetValue(TermsTextProperty); }
            set { SetValue(TermsTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that represents redeem text (e.g. Redeem now).
        /// </summary>
        public string RedeemText
        {
            get { return (string)GetValue(RedeemTextProperty); }
            set { SetValue(RedeemTextProperty, value); }
        }

        /// <summary>
        /// Builds the visual tree for the <see cref="PageTeaser"/> 
        /// control when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The whole layout root is the content area. A tap anywhere on it that is not handled
            // raises TeaserTap.
            var mainPanel = GetTemplateChild(LayoutRootKey) as Panel;
            if (mainPanel != null)
            {
                mainPanel.Tap += OnPanelTap;
            }

            // The redeem text block serves as the action area.
            var buttonTextblock = GetTemplateChild(DealRedeemTextKey) as TextBlock;
            if (buttonTextblock != null)
            {
                buttonTextblock.Tap += OnActionTap;
            }

            // The block is looked up here and refreshed at once, because TermsText may have been
            // set before the template existed, when there was no block to update.
            termsBlock = GetTemplateChild(DealTermsTextKey) as TextBlock;
            UpdateTermsText();
        }

        /// <summary>
        /// This can run before the template is applied. UpdateTermsText does nothing while
        /// termsBlock is null.
        /// </summary>
        private static void OnTermsTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((PageTeaser)sender).UpdateTermsText();
        }

        private void UpdateTermsText()
        {
            if (termsBlock != null)
            {
                //hides terms bloc if terms text is not set
                termsBlock.Visibility = string.IsNullOrEmpty(TermsText) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void OnPanelTap(object sender, GestureEventArgs e)
        {
            TeaserTap(this, EventArgs.Empty);
        }

        private void OnActionTap(object sender, GestureEventArgs e)
        {
            // Marking the tap handled stops it reaching the layout root's Tap handler. A redeem
            // tap therefore raises only ActionTap, not TeaserTap as well.
            e.Handled = true;
            ActionTap(this, EventArgs.Empty);
        }
    }
}
