using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CydeNo.Services;
using CydeNo.OneWorld.ImageService;
using CydeNo.OneWorld.ImageService.Transforms;

namespace CydeNo.UIComponents.Helper
{
    /// <summary>
    /// Visual tree search helpers and display rules shared by the list controls.
    /// </summary>
    public static class UIHelpers
    {
        /// <summary>
        /// Distances are in meters, so values of 100 km and above are hidden.
        /// </summary>
        private const int MaxDistanceToShow = 100000;

        public static TimeSpan CalculateDuration(double targetAngle, double oldAngle, double rotationSpeedFactor)
        {
            double angleDelta = Math.Abs(targetAngle - oldAngle);
            // Example: turning from 10° to 100° with factor 1000 gives 90*1000/360 = 250 ms. The
            // absolute difference is not wrapped, so 350° to 10° gives 340°, not 20°.
            var duration = angleDelta*rotationSpeedFactor/360;
            
            return TimeSpan.FromMilliseconds(duration);
        }

        /// <summary>
        /// Finds the child scrollviewer.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public static ScrollViewer FindScrollViewer(this DependencyObject parent)
        {
            return FindUIElement(parent, typeof(ScrollViewer)) as ScrollViewer;
        }

        /// <summary>
        ///   Iterates through the given parents child elements and returns one
        ///   of the given type (or null).
        /// </summary>
        /// <param name="parent"> The parent element. </param>
        /// <param name="targetType"> The target type. </param>
        /// <returns> Returns desired type of UI element. </returns>
        public static UIElement FindUIElement(this DependencyObject parent, Type targetType)
        {
            if (parent == null)
            {
                return null;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                // The cast assumes every child in the visual tree is a UIElement; any other child
                // type throws.
                var child = (UIElement)VisualTreeHelper.GetChild(parent, i);
                // Requires an exact type match, so subclasses of targetType are not found.
                if (child.GetType() == targetType)
                {
                    return child;
                }

                // The search is depth first and returns the first match in child order.
                var result = FindUIElement(child, targetType);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        ///   Iterates through the childs, to find the DataTemplate root
        /// </summary>
        /// <param name="obj"> The parent element. </param>
        /// <returns> Returns root element of a DataTemplate. </returns>
        public static FrameworkElement FindDataTemplateRoot(DependencyObject obj)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject currentChild = VisualTreeHelper.GetChild(obj, i);

                if (currentChild is ContentPresenter)
                {
                    // Returns the first child of the first ContentPresenter found; if that
                    // presenter has no child, GetChild throws.
                    return (FrameworkElement)VisualTreeHelper.GetChild(currentChild, 0);
                }
                var result = FindDataTemplateRoot(currentChild);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every exact type match, including matches nested inside other matches, in
        /// depth-first order into the caller's list.
        /// </summary>
        public static void GetChildren(UIElement parent, Type targetType, ref List<UIElement> children)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var child = (UIElement)VisualTreeHelper.GetChild(parent, i);
                    if (child.GetType() == targetType)
                    {
                        children.Add(child);
                    }
                    GetChildren(child, targetType, ref children);
                }
            }
        }

        /// <summary>
        /// Returns true if the given value for the distance value should be displayed,
        /// i.e whether the application shows distance for a possitive, non zero and non very large distance.
        /// </summary>
        /// <param name="distance">Distance value in meters</param>
        /// <param name="considerGpsType">Whether it should be checked if the current GPS location is based on the actual current position in which case the distances would be valid and not precalculated.</param>
        /// <returns>True is the distance should be displayed. False otherwise</returns>
        public static bool ShowDistance(int distance, bool considerGpsType = true)
        {
            var hasActualGPS = !considerGpsType;
            if (considerGpsType)
            {
                var settings = SettingsService.Current.ApplicationSettings;
                // When considerGpsType is false, hasActualGPS stays true, so only the distance
                // bounds apply.
                hasActualGPS = MapService.Current.MapControl.LocationSource != null && settings.IsUserPositioningEnabled && MapService.Current.MapControl.LocationSource.Status == OneWorld.LocationStatus.Ready;
            }
            // Both bounds are exclusive, so a distance of 0 or of 100000 is hidden.
            return distance > 0 && distance < MaxDistanceToShow && hasActualGPS;

        }
    }
}
