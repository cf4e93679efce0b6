/*
 * Page code-behind that exposes the map options controls to outside code: most click events are
 * passed straight through to the matching control, and a set of setter methods pushes subtitles,
 * check states, images and visibility into those controls. Manage maps is the one exception. Its
 * click goes through an internal handler that raises ManageMapsClick with the page as sender. On
 * each arrival the page clears IsOpeningManageMaps and restores scroll state only after
 * tombstoning. On each departure it saves scroll state to the page State.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using Drive.FrameworkExtensions;
using Drive.Pages.MapOptions.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using Drive.Common.Assets.i18n;

namespace Drive.Pages.MapOptions
{
	public partial class MapOptionsPage : ApplicationPage, IMapOptionsPage
	{
		/// <summary>
		/// Unlike the other events, this one is a real event field raised by OnManageMapsClick, so
		/// its handlers receive the page, not the clicked item, as sender.
		/// </summary>
		public event RoutedEventHandler ManageMapsClick;

		/// <summary>
		/// The add and remove accessors attach handlers directly to TrafficFlowsItem, so handlers
		/// see the control as sender and must be removed with the same delegate instance; the
		/// events below follow the same pattern.
		/// </summary>
		public event RoutedEventHandler TrafficFlowsClick
		{
			add { TrafficFlowsItem.Click += value; }
			remove { TrafficFlowsItem.Click -= value; }
		}

		public event RoutedEventHandler LandmarksClick
		{
			add { LandmarksCheckBox.Click += value; }
			remove { LandmarksCheckBox.Click -= value; }
		}

		public event RoutedEventHandler MapColorsClick
		{
			add { MapColorsItem.Click += value; }
			remove { MapColorsItem.Click -= value; }
		}

		public event RoutedEventHandler MapOrientationClick
		{
			add { MapOrientationItem.Click += value; }
			remove { MapOrientationItem.Click -= value; }
		}

		public event RoutedEventHandler FavoritesOnMapClick
		{
			add { FavoritesOnMapCheckBox.Click += value; }
			remove { FavoritesOnMapCheckBox.Click -= value; }
		}

		public event RoutedEventHandler AutoZoomClick
		{
			add { AutoZoomCheckBox.Click += value; }
			remove { AutoZoomCheckBox.Click -= value; }
		}

		public event RoutedEventHandler PoiCategoriesClick
		{
			add { PoiCategoriesItem.Click += value; }
			remove { PoiCategoriesItem.Click -= value; }
		}

		/// <summary>
		/// Only cleared in this class, in OnNavigatedTo; nothing shown here sets it to true.
		/// </summary>
		public bool IsOpeningManageMaps { get; set; }

		public MapOptionsPage()
		{
			InitializeComponent();

			 // Using NavigatedTo and NavigatedFrom instead of LoadStateFrom and SaveStateTo so we're not calling them when swapping controls
			NavigatedTo += OnNavigatedTo;
			NavigatedFrom += OnNavigatedFrom;

			// ManageMapsItem is the only item wired internally, because its click must be
			// re-raised through ManageMapsClick rather than forwarded.
			ManageMapsItem.Click += OnManageMapsClick;
		}

		private void OnManageMapsClick(object sender, RoutedEventArgs e)
		{
			// Invoking a null delegate would throw, so the event is raised only when at least one
			// handler is subscribed.
			if (ManageMapsClick != null)
			{
				ManageMapsClick(this, e);
			}
		}
		
		public void SetLandmarksCheckBox(bool isChecked, string subtitle)
		{
			LandmarksCheckBox.SubTitle = subtitle;
			LandmarksCheckBox.IsChecked = isChecked;
			// UpdateToggle runs after both properties are assigned, so it sees the new subtitle
			// and checked state; the other two checkbox setters keep the same order.
			LandmarksCheckBox.UpdateToggle();
		}

		public void SetMapColorsItem(string subtitle, ImageSource bitmapImage)
		{
			MapColorsItem.SubTitle = subtitle;
			MapColorsItem.ImageSource = bitmapImage;
		}

		public void SetMapOrientationItem(string subtitle, ImageSource bitmapImage)
		{
			MapOrientationItem.SubTitle = subtitle;
			MapOrientationItem.ImageSource = bitmapImage;
		}

		public void SetFavoritesOnMapCheckBox(bool isChecked, string subtitle)
		{
			FavoritesOnMapCheckBox.SubTitle = subtitle;
			FavoritesOnMapCheckBox.IsChecked = isChecked;
			FavoritesOnMapCheckBox.UpdateToggle();
		}

		public void SetTrafficFlowsItemSubtitle(string subtitle)
		{
			TrafficFlowsItem.SubTitle = subtitle;
		}

		public void SetAutoZoomCheckBox(bool isChecked, string subtitle)
		{
			AutoZoomCheckBox.SubTitle = subtitle;
			AutoZoomCheckBox.IsChecked = isChecked;
			AutoZoomCheckBox.UpdateToggle();
		}

		public void SetPoiCategoriesItem(string subtitle)
		{
			PoiCategoriesItem.SubTitle = subtitle;
		}

		public void SetLandmarksCheckBoxVisible(bool visible)
		{
			// Collapsed rather than hidden, so the item takes no layout space while it is not
			// shown.
			LandmarksCheckBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		public void SetPoiCategoryItemVisible(bool visible)
		{
			PoiCategoriesItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		public void ShowGoOnlineDialog(Action action)
		{
			CommonDialogHelper.ShowGoOnlineDialog(StringResources.wp7_drive_dgl_GoOnline_1, action, this, false);
		}

		private void OnNavigatedTo(object sender, NavigationEventArgs e)
		{
			// The container state is read back only when the page instance was recreated after
			// tombstoning; on an ordinary return the existing container still holds its position.
			if (ComingBackFromTombstoning)
			{
				ScrollableContainer.LoadStateFrom(State);
			}

			IsOpeningManageMaps = false;
		}

		private void OnNavigatedFrom(object sender, NavigationEventArgs e)
		{
			// Saved on every departure, so any later tombstone restore has state to load.
			ScrollableContainer.SaveStateTo(State);
		}

		private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			// Keeps the scrollable container laid out for the page's current orientation.
			ScrollableContainer.Orientation = e.Orientation;
		}
	}
}
