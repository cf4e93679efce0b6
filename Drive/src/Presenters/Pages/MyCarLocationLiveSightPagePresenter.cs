/*
 * Keeps the LiveSight page's map settings across visits and detaches its visual content while the
 * app goes to an external address. Setup restores map settings from storage and subscribes to
 * navigation and resume events. On navigating away the settings are saved as bytes; for an
 * external target, LiveSight is hidden, the LayoutRoot children are moved into visualTreeSafe, the
 * page is collapsed and a collection is forced. Navigating back or resuming puts the saved
 * children back once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages;
using Drive.Pages.Interfaces;


using CydeNo.OneWorld;
using Drive.Services.Interfaces;

namespace Drive.Presenters.Pages
{
	/// <summary>
	/// This is a Presenter for the MyCarLocationLiveSightPage.
	///
	/// </summary>
	public class MyCarLocationLiveSightPagePresenter : ApplicationPagePresenter
	{
		/// <summary>
		/// Storage key shared by SaveMapSettings and RestoreMapSettings for the map settings byte
		/// array.
		/// </summary>
		private const string OneWorldMapSettingsKey = "oneWorldMapSettings";

		private IMyCarLocationLiveSightPage liveSightPage;

		private ISettingsStorageService storage;

		/// <summary>
		/// Holds the LayoutRoot children detached before an external navigation; null when nothing
		/// is waiting to be restored.
		/// </summary>
		private IList<UIElement> visualTreeSafe;

		public override void Setup(IPage page)
		{
			this.liveSightPage = (IMyCarLocationLiveSightPage)page;
			this.storage = ApplicationContext.Services.Storage;

			this.RestoreMapSettings();

			this.liveSightPage.NavigatedTo += this.OnNavigatedTo;		
			this.liveSightPage.NavigatingFrom += this.OnNavigatingFrom;
			this.liveSightPage.ResumingFromBackground += this.OnResumingFromBackground;
		}

		private void OnNavigatedTo(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{
			this.RestoreVisualTree();

			// After tombstoning, LiveSight is shown without its activation animation.
			if (this.liveSightPage.ComingBackFromTombstoning)
			{
				this.liveSightPage.Map.LiveSight.ActivationAnimation = ActivationAnimation.None;
			}

			this.liveSightPage.Map.LiveSight.IsVisible = true;

			this.liveSightPage.Visibility = Visibility.Visible;
			this.liveSightPage.UpdateLayout();
		}

		private void OnNavigatingFrom(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
		{
			// Settings are saved on every navigation away, whether the target is external or not.
			this.SaveMapSettings();

			//NOTE: The LiveSight client should be freed before showing the
			//external task loading page, because it tend to hang the app
			//when there is a map download or update case.
			if (NavigationHelper.IsExternalAddress(e.Uri))
			{
				this.liveSightPage.Map.LiveSight.ActivationAnimation = ActivationAnimation.None;
				this.liveSightPage.Map.LiveSight.IsVisible = false;

				// ToList copies the children into a new list, so the Clear on the next line leaves
				// the saved copy intact.
				this.visualTreeSafe = ((MyCarLocationLiveSightPage)this.liveSightPage).LayoutRoot.Children.ToList();
				((MyCarLocationLiveSightPage)this.liveSightPage).LayoutRoot.Children.Clear();
				
				this.liveSightPage.UpdateLayout();

				this.liveSightPage.Visibility = Visibility.Collapsed;

				// Forces a collection so memory held by the hidden LiveSight and the detached
				// elements can be reclaimed before the external page appears.
				GC.Collect();
			}
		}

		private void OnResumingFromBackground(object sender, EventArgs e)
		{
			this.RestoreVisualTree();
		}

		private void RestoreVisualTree()
		{
			// Both NavigatedTo and resume call this; setting the field to null afterwards makes a
			// second call add nothing.
			if (this.visualTreeSafe != null)
			{
				foreach (var i in this.visualTreeSafe)
				{
					((MyCarLocationLiveSightPage)this.liveSightPage).LayoutRoot.Children.Add(i);
				}

				this.visualTreeSafe = null;
			}
		}

		private void RestoreMapSettings()
		{
			// A missing key gives null, and the map then keeps its current settings.
			var restore = this.storage.GetValueOrDefault<byte[]>(OneWorldMapSettingsKey, null);

			if (restore != null)
			{
				this.liveSightPage.Map.RestoreSettings(restore);
			}
		}

		private void SaveMapSettings()
		{
			var save = this.liveSightPage.Map.StoreSettings();

			this.storage.AddOrUpdateValue(OneWorldMapSettingsKey, save);
		}
	}
}
