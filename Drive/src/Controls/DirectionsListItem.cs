/*
 * A button that holds the display data for one directions step as dependency properties: icon,
 * title, subtitle, time and distance from the start, a first-item flag and a traffic severity. Its
 * style template can bind to these values, and the constructor sets DefaultStyleKey to this type
 * so that style is applied.
 */
using Drive.Entities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Drive.Controls
{
    public class DirectionsListItem : Button
    {
        // Dependency properties
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(DirectionsListItem), null);

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(DirectionsListItem), null);

        public static readonly DependencyProperty SubTitleProperty =
            DependencyProperty.Register("SubTitle", typeof(string), typeof(DirectionsListItem), null);

        public static readonly DependencyProperty TimeFromStartProperty =
            DependencyProperty.Register("TimeFromStart", typeof(string), typeof(DirectionsListItem), null);

        public static readonly DependencyProperty DistanceFromStartProperty =
            DependencyProperty.Register("DistanceFromStart", typeof(string), typeof(DirectionsListItem), null);

        /// <summary>
        /// Like the others, this property is registered with no metadata, so no change callback
        /// runs; setting it only refreshes whatever in the template binds to it.
        /// </summary>
        public static readonly DependencyProperty IsFirstProperty =
            DependencyProperty.Register("IsFirst", typeof(bool), typeof(DirectionsListItem), null);

        public static readonly DependencyProperty TrafficSeverityProperty =
            DependencyProperty.Register("TrafficSeverity", typeof(TrafficIncidentSeverity), typeof(DirectionsListItem), null);

        // Properties
        public ImageSource ImageSource
        {
            // This getter uses as rather than a cast, so a stored value of another type reads back
            // as null instead of throwing, unlike the other getters.
            get { return GetValue(ImageSourceProperty) as ImageSource; }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        /// <summary>
        /// Time and distance arrive as already formatted strings, and the control does no parsing,
        /// formatting or arithmetic on them.
        /// </summary>
        public string TimeFromStart
        {
            get { return (string)GetValue(TimeFromStartProperty); }
            set { SetValue(TimeFromStartProperty, value); }
        }

        public string DistanceFromStart
        {
            get { return (string)GetValue(DistanceFromStartProperty); }
            set { SetValue(DistanceFromStartProperty, value); }
        }

        public bool IsFirst
        {
            get { return (bool)GetValue(IsFirstProperty); }
            set { SetValue(IsFirstProperty, value); }
        }

        public TrafficIncidentSeverity TrafficSeverity
        {
            get { return (TrafficIncidentSeverity)GetValue(TrafficSeverityProperty); }
            set { SetValue(TrafficSeverityProperty, value); }
        }

        public DirectionsListItem()
        {
            // Makes the theme look up the style keyed on DirectionsListItem rather than Button's,
            // so the template that shows these properties is used.
            DefaultStyleKey = typeof(DirectionsListItem);
        }
    }
}
