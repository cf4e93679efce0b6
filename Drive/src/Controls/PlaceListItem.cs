/*
 * A tappable list entry for a place. Address title, subtitle, distance, category icon, subtitle
 * wrapping and a track-included note are dependency properties, so the control template binds to
 * them and updates when they change. The three visual states declared on the class share one state
 * group, so the template shows only one of description pressed, icon pressed or unpressed at a
 * time. Each CLR property is a thin wrapper that casts the stored value back to its type.
 */
using System.Windows;
using System.Windows.Media;

namespace Drive.Controls
{
    /// <summary>
    /// States in the same group exclude each other, so entering one leaves whichever of the other
    /// two was active.
    /// </summary>
    [TemplateVisualState(Name = "DescriptionPressed", GroupName = "PressedStates")]
    [TemplateVisualState(Name = "IconPressed", GroupName = "PressedStates")]
    [TemplateVisualState(Name = "Unpressed", GroupName = "PressedStates")]
    public class PlaceListItem : IconTappableButtonBase
    {
        /// <summary>
        /// Registered with null metadata, so an unset text property reads back as null rather than
        /// an empty string.
        /// </summary>
        public static readonly DependencyProperty AddressTitleProperty =
            DependencyProperty.Register("AddressTitle", typeof(string), typeof(PlaceListItem), null);

        public static readonly DependencyProperty AddressSubTitleProperty =
            DependencyProperty.Register("AddressSubTitle", typeof(string), typeof(PlaceListItem), null);

        public static readonly DependencyProperty DistanceProperty =
            DependencyProperty.Register("Distance", typeof(string), typeof(PlaceListItem), null);

        /// <summary>
        /// Holds any ImageSource, such as a BitmapImage built from a relative asset URI; it reads
        /// back null when unset.
        /// </summary>
        public static readonly DependencyProperty CategoryIconSourceProperty =
            DependencyProperty.Register("CategoryIconSource", typeof(ImageSource), typeof(PlaceListItem), null);

        /// <summary>
        /// Defaults to Wrap, so a long subtitle breaks onto new lines unless a caller sets NoWrap.
        /// </summary>
        public static readonly DependencyProperty SubTitleWrappingProperty =
            DependencyProperty.Register("SubTitleWrapping", typeof(TextWrapping), typeof(PlaceListItem), new PropertyMetadata(TextWrapping.Wrap));

        public static readonly DependencyProperty TrackIncludedTextProperty =
            DependencyProperty.Register("TrackIncludedText", typeof(string), typeof(PlaceListItem), null);

        /// <summary>
        /// Defaults to Collapsed and is independent of the text. Setting TrackIncludedText alone
        /// therefore does not show the note; this must also be set to Visible.
        /// </summary>
        public static readonly DependencyProperty TrackIncludedVisibilityProperty =
            DependencyProperty.Register("TrackIncludedVisibility", typeof(Visibility), typeof(PlaceListItem), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceListItem"/> class.
        /// </summary>
        public PlaceListItem()
        {
            // Makes the style lookup use this type, so the template that names the three states is
            // applied.
            this.DefaultStyleKey = typeof(PlaceListItem);
        }

        /// <summary>
        /// Adress main text.
        /// </summary>
        public string AddressTitle
        {
            // Values go through GetValue and SetValue, so bindings, styles and animations on the
            // registered property are reflected here.
            get { return (string)GetValue(AddressTitleProperty); }
            set { SetValue(AddressTitleProperty, value); }
        }

        /// <summary>
        /// Address subtitle.
        /// </summary>
        public string AddressSubTitle
        {
            get { return (string)GetValue(AddressSubTitleProperty); }
            set { SetValue(AddressSubTitleProperty, value); }
        }

        /// <summary>
        /// Distance string.
        /// </summary>
        public string Distance
        {
            get { return (string)GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }

        /// <summary>
        /// Category icon source.
        /// </summary>
        public ImageSource CategoryIconSource
        {
            get { return (ImageSource)GetValue(CategoryIconSourceProperty); }
            set { SetValue(CategoryIconSourceProperty, value); }
        }

        /// <summary>
        /// Wrapping of the subtitle texts.
        /// </summary>
        public TextWrapping SubTitleWrapping
        {
            // The cast is safe without a null check because the registered default is Wrap, not
            // null.
            get { return (TextWrapping)GetValue(SubTitleWrappingProperty); }
            set { SetValue(SubTitleWrappingProperty, value); }
        }

        /// <summary>
        /// Track included text.
        /// </summary>
        public string TrackIncludedText
        {
            get { return (string)GetValue(TrackIncludedTextProperty); }
            set { SetValue(TrackIncludedTextProperty, value); }
        }

        /// <summary>
        /// Track included text visibility.
        /// </summary>
        public Visibility TrackIncludedVisibility
        {
            // Reads back Collapsed until set, following the registered default.
            get { return (Visibility)GetValue(TrackIncludedVisibilityProperty); }
            set { SetValue(TrackIncludedVisibilityProperty, value); }
        }
    }
}
