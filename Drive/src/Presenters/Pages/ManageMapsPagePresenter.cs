/*
 * Handles the Download and Update buttons of the map management page. Setup casts the page, sets
 * its title, hooks both buttons and creates the OpenMapTaskAction the click handlers use, so it
 * must run before any click. Each click checks the Online setting: when offline it shows a
 * go-online dialog and hands it the matching open method as its action, otherwise it opens the
 * task at once. Both open paths log the same "ManageMaps" analytics event before delegating to the
 * task action.
 */
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.MapOptions.Interfaces;
using Drive.Pages.MapSearch.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Filters;
using System.Windows;
using Drive.UI.Controls;
using Drive.Utils;
using Drive.Presenters.CommonActions;

namespace Drive.Presenters.Pages
{
	/// <summary>
	/// This is a Presenter for a ManageMapsPage.
	///
	/// </summary>
	public class ManageMapsPagePresenter : ApplicationPagePresenter
	{
		private IManageMapsPage manageMapsPage;

		private OpenMapTaskAction mapTaskAction;

		public override void Setup(IPage page)
		{
			this.manageMapsPage = (IManageMapsPage)page;

			this.manageMapsPage.PageTitle = ApplicationService.ProductNameCapital;

			this.manageMapsPage.DownloadMapsButtonClick += this.OnDownloadMapsButtonClicked;
			this.manageMapsPage.UpdateMapsButtonClick += this.OnUpdateMapsButtonClicked;

			this.mapTaskAction = new OpenMapTaskAction();
		}

		private void OnUpdateMapsButtonClicked(object sender, RoutedEventArgs e)
		{
			if (!ApplicationContext.Services.AppSettings.Online)
			{
				// The task is not opened here; the method is passed to the dialog as its action,
				// and the return keeps it from also opening directly.
				this.ShowDialog(this.OpenMapUpdaterTask, StringResources.wp7_drive_dgl_GoOnline_1);
				return;
			}

			this.OpenMapUpdaterTask();
		}

		private void OnDownloadMapsButtonClicked(object sender, RoutedEventArgs e)
		{
			if (!ApplicationContext.Services.AppSettings.Online)
			{
				this.ShowDialog(this.OpenMapDownloaderTask, StringResources.wp7_drive_dgl_GoOnline_1);
				return;
			}

			this.OpenMapDownloaderTask();
		}

		private void ShowDialog(System.Action action, string text)
		{
			// The page is cast with "as", so a page that does not implement IDialogPage is passed
			// as null.
			CommonDialogHelper.ShowGoOnlineDialog(text, action, this.manageMapsPage as IDialogPage, false);
		}

		private void OpenMapDownloaderTask()
		{
			// Download and update log the same event name, so analytics does not tell them apart.
			ApplicationContext.Services.Analytics.LogEvent("ManageMaps");
			this.mapTaskAction.OpenMapDownloaderTask();
		}

		private void OpenMapUpdaterTask()
		{
			ApplicationContext.Services.Analytics.LogEvent("ManageMaps");
			this.mapTaskAction.OpenMapUpdaterTask();
		}
	}
}
