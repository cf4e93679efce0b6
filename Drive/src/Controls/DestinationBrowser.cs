/*
 * Shows a swipeable carousel of destinations built from up to three reused items: the one on
 * screen, the previous one and the next one. Bind must run first, because nearly every member
 * reads dataModel. With more than one destination, the neighbours sit just off screen, left and
 * right in portrait or above and below in landscape, and their indexes wrap around the array.
 * OnDragDelta moves all three items together and rotates them through RelocateControls once the
 * centre item passes half its size. A flick or the end of a drag then calls FinishTransition to
 * slide the items to their rest slots, and OnAnimationCompleted clears the transition flag and
 * raises SelectionChanged.
 */
namespace Drive.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using Drive.Entities;
	using Drive.FrameworkExtensions;
	using Drive.Services.Interfaces;
	using Drive.Utils;

	/// <summary>
	/// The destination browser lets the user browse between multiple results.
	/// When only one result is available, no swiping gestures are initialized.
	/// </summary>
	public class DestinationBrowser : Grid
	{
		/// <summary>
		/// The three item slots. RelocateControls swaps these references rather than creating
		/// controls, so each slot can hold any of the three item objects at a given time.
		/// </summary>
		private DestinationBrowserItem previousItem;
		private DestinationBrowserItem currentItem;
		private DestinationBrowserItem nextItem;

		/// <summary>
		/// Set by FinishTransition and cleared by OnAnimationCompleted or StopTransitions. While it
		/// is set, flicks are ignored and OnDragCompleted does not start another slide.
		/// </summary>
		private bool transitionInProgress;
		/// <summary>
		/// True once OnDragDelta has already rotated the items during the current gesture, so
		/// OnFlick does not rotate them a second time.
		/// </summary>
		private bool itemsRelocatedOnDelta;

		private Microsoft.Phone.Controls.PageOrientation orientation;
		/// <summary>
		/// Null before Bind and after Clean, which is what IsEmpty checks.
		/// </summary>
		private Destination[] dataModel;
		private IAppSettingsService appSettings;
		private IFavoritesService favorites;
		/// <summary>
		/// Only the centre item ever shows the button; Bind and RelocateControls always hide it on
		/// the previous and next items.
		/// </summary>
		private bool showFavoritesButton;

		public event EventHandler<DestinationEventArgs> DestinationAddedToFavorites;

		public event EventHandler<DestinationEventArgs> DestinationRemovedFromFavorites;

		public event EventHandler<EventArgs> SelectionChanged;

		private enum TransitionDirection
		{
			Left,
			Right,
			Up,
			Down
		}

		/// <summary>
		/// Kept within the bounds of dataModel, either by IsIndexValid or by the wrap-around in
		/// GetPreviousIndex and GetNextIndex.
		/// </summary>
		public int SelectedIndex { get; private set; }

		public bool ShowFavoritesButton
		{
			get
			{
				return this.showFavoritesButton;
			}

			set
			{
				// If no item exists yet, the value is only stored; Bind applies it when it creates
				// the centre item.
				this.showFavoritesButton = value;
				if (this.currentItem != null)
				{
					this.currentItem.SetFavoritesButtonVisibility(this.showFavoritesButton);
				}
			}
		}

		/// <summary>
		/// Gets the selected destination
		/// </summary>
		public Destination SelectedDestination
		{
			get
			{
				// Throws if Bind has not supplied data, since dataModel is then null.
				return this.dataModel[this.SelectedIndex];
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is empty.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
		/// </value>
		public bool IsEmpty
		{
			get
			{
				return this.dataModel == null || this.dataModel.Length == 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has only one result to be displayed.
		/// </summary>
		private bool IsSingleResult
		{
			get
			{
				// Assumes dataModel is not null; callers check IsEmpty first or run after Bind.
				return this.dataModel.Length == 1;
			}
		}

		/// <summary>
		/// Gets or sets the state of the device's orientation.
		/// </summary>
		public Microsoft.Phone.Controls.PageOrientation Orientation
		{
			get
			{
				return orientation;
			}
			set
			{
				// Setting the same orientation again does nothing, so the items are not
				// repositioned in that case.
				if (value != orientation)
				{
					orientation = value;
					ReorientateItems(orientation);
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DestinationBrowser"/> class.
		/// </summary>
		public DestinationBrowser()
		{
			SelectedIndex = 0;
			appSettings = ApplicationContext.Services.AppSettings;
			favorites = ApplicationContext.Services.FavoritesService;
			// Goes through the property, but currentItem is still null here, so only the field
			// changes.
			ShowFavoritesButton = true;
		}

		/// <summary>
		/// Binds the specified data source to this control.
		/// If only one item is provided, no swiping gestures are
		/// initialized.
		/// </summary>
		/// <param name="dataSource">Array of destinations to bind</param>
		/// <param name="selectedIndex">Index of the initially selected destination</param>
		/// <exception cref="IndexOutOfRangeException">If the selected index does not match any item provided by the data source.</exception>
		public void Bind(Destination[] dataSource, int selectedIndex = 0)
		{
			// The array is stored before the index is checked, so an invalid index throws with the
			// new data already in place. An empty array makes every index invalid, and a null
			// array throws inside IsIndexValid.
			this.dataModel = dataSource;

			if (!this.IsIndexValid(selectedIndex))
			{
				throw new IndexOutOfRangeException(
				"The selected index does not match any items in the data source: " + selectedIndex +
				", items: " + this.dataModel.Length);
			}

			if (this.Children == null)
			{
				// Without a children collection the data is kept but no items are built.
				return;
			}

			if (this.currentItem == null)
			{
				// The centre item is created only once and reused on later Bind calls, so its
				// favourite handler is attached only once.
				this.currentItem = new DestinationBrowserItem();
				this.Children.Add(this.currentItem);
				this.currentItem.SetFavoritesButtonVisibility(ShowFavoritesButton);
				this.currentItem.FavoriteClicked += this.OnFavoriteClicked;
			}

			this.SelectedIndex = selectedIndex;

			this.BindItem(this.currentItem, this.SelectedDestination);

			// With two or more destinations, the old neighbours are discarded and fresh ones are
			// built around the reused centre item.
			if (!this.IsSingleResult)
			{
				if (this.previousItem != null)
				{
					this.Children.Remove(this.previousItem);
				}

				if (this.nextItem != null)
				{
					this.Children.Remove(this.nextItem);
				}

				// Detaching the handlers first keeps the reused centre item from being subscribed
				// twice when Bind is called again.
				this.currentItem.DragDelta -= this.OnDragDelta;
				this.currentItem.DragCompleted -= this.OnDragCompleted;
				this.currentItem.Flick -= this.OnFlick;
				this.currentItem.AnimationCompleted -= this.OnAnimationCompleted;

				this.previousItem = new DestinationBrowserItem();
				this.nextItem = new DestinationBrowserItem();

				this.previousItem.SetFavoritesButtonVisibility(false);
				this.nextItem.SetFavoritesButtonVisibility(false);

				// Must come after both neighbours exist, because it sizes all three items and the
				// offsets below read those widths.
				ResizeItems();

				int nextIndex = this.GetNextIndex();
				int previousIndex = this.GetPreviousIndex();

				this.BindItem(this.previousItem, this.dataModel[previousIndex]);
				this.BindItem(this.nextItem, this.dataModel[nextIndex]);

				// Places the neighbours in portrait slots using the resource width, since the
				// items have not been laid out yet. For example, a width of 400 puts previous at X
				// -400 and next at X 400.
				this.previousItem.RenderTransform.SetValue(TranslateTransform.XProperty, -this.previousItem.Width);
				this.nextItem.RenderTransform.SetValue(TranslateTransform.XProperty, this.currentItem.Width);

				this.previousItem.DragDelta += this.OnDragDelta;
				this.currentItem.DragDelta += this.OnDragDelta;
				this.nextItem.DragDelta += this.OnDragDelta;

				this.previousItem.DragCompleted += this.OnDragCompleted;
				this.currentItem.DragCompleted += this.OnDragCompleted;
				this.nextItem.DragCompleted += this.OnDragCompleted;

				this.currentItem.Flick += this.OnFlick;
				this.previousItem.Flick += this.OnFlick;
				this.nextItem.Flick += this.OnFlick;

				this.currentItem.AnimationCompleted += this.OnAnimationCompleted;

				this.previousItem.SetValue(FrameworkElement.NameProperty, "PreviousItem");
				this.currentItem.SetValue(FrameworkElement.NameProperty, "CurrentItem");
				this.nextItem.SetValue(FrameworkElement.NameProperty, "NextItem");

				this.Children.Add(this.previousItem);
				this.Children.Add(this.nextItem);

				// The offsets above are for portrait, so in landscape the neighbours are moved to
				// vertical slots.
				if (FwUtils.IsLandscape(this.orientation))
				{
					this.ReorientateItems(this.orientation);
				}
			}
			else
			{
				// A single result has no neighbours and no gesture handlers, so it only gets
				// minimum sizes.
				this.ResizeItems();
			}
		}

		/// <summary>
		/// Removes all elements.
		/// </summary>
		public void Clean()
		{
			// Handlers are not detached; the items are simply dropped, and IsEmpty becomes true
			// until Bind runs again.
			this.Children.Clear();

			this.currentItem = null;
			this.nextItem = null;
			this.previousItem = null;
			this.dataModel = null;
		}

		/// <summary>
		/// Changes the selected index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>true if index has been changed, false otherwise</returns>
		public bool SetSelectedIndex(int index)
		{
			// Out-of-range indexes return false without rebinding anything or raising
			// SelectionChanged.
			if (!this.IsIndexValid(index))
			{
				return false;
			}

			this.SelectedIndex = index;

			// Needs a prior Bind that created currentItem.
			this.BindItem(this.currentItem, this.SelectedDestination);

			if (!this.IsSingleResult)
			{
				this.BindItem(this.previousItem, this.dataModel[this.GetPreviousIndex()]);
				this.BindItem(this.nextItem, this.dataModel[this.GetNextIndex()]);
			}

			if (this.SelectionChanged != null)
			{
				// Raised at once, unlike a swipe, where SelectionChanged waits for the slide
				// animation to complete.
				this.SelectionChanged(this, new EventArgs());
			}

			return true;
		}

		/// <summary>
		/// Check if the provided index it's within the lower and
		/// upper limit of data source.
		/// </summary>
		private bool IsIndexValid(int index)
		{
			// Reads dataModel.Length, so it throws when no data has been bound.
			return index < this.dataModel.Length && index >= 0;
		}

		/// <summary>
		/// Binds the specified destination browser item with the
		/// given destination.
		/// </summary>
		private void BindItem(DestinationBrowserItem item, Destination destination)
		{
			// When no position is available, -1 is passed on as the distance instead of a measured
			// value.
			var position = LocationHelper.GetCurrentPosition();

			double distance = position != null ? destination.Position.GetDistanceTo(position) : -1;
			var measure = DistanceHelper.GetReadableDistanceMeasure(distance, this.appSettings.Unit);
			item.Header = measure.Value;
			item.Unit = measure.Unit;

			item.Title = destination.AddressTitle;
			item.Detail = destination.AddressSubTitle;

			// Bind the icon,
			if (FavoritesHelper.IsFavorite(this.favorites, destination))
			{
				item.SetRemoveFavoriteIcon();
			}
			else
			{
				item.SetAddFavoriteIcon();
			}
		}

		/// <summary>
		/// Handles the user favorite clicked.
		/// </summary>
		public void OnFavoriteClicked(object sender, EventArgs e)
		{
			// Clicks are ignored while the favourites service is synchronizing, so the toggle
			// cannot interleave with a sync.
			if (this.favorites.IsSynchronizing)
			{
				return;
			}

			// Toggles the favourite state of the selected destination. The service is updated
			// first, then the icon, then listeners are told.
			if (FavoritesHelper.IsFavorite(this.favorites, this.SelectedDestination))
			{
				this.favorites.Remove(this.SelectedDestination);
				this.currentItem.SetAddFavoriteIcon();
				
				if (this.DestinationRemovedFromFavorites != null)
				{
					this.DestinationRemovedFromFavorites(this, new DestinationEventArgs(this.SelectedDestination));
				}
			}
			else
			{
				this.favorites.Add(this.SelectedDestination);
				this.currentItem.SetRemoveFavoriteIcon();
				if (this.DestinationAddedToFavorites != null)
				{
					this.DestinationAddedToFavorites(this, new DestinationEventArgs(this.SelectedDestination));
				}
			}

			// Runs after either branch, adding or removing.
			this.favorites.CheckAndHandleAccountSynchronizationPossible();
		}

		/// <summary>
		/// Gets the index of the previous destination.
		/// </summary>
		private int GetPreviousIndex()
		{
			// Wraps to the last item; for example, index 0 of 5 gives 4. With two items, previous
			// and next are the same destination.
			if (this.SelectedIndex <= 0)
			{
				return this.dataModel.Length - 1;
			}

			return this.SelectedIndex - 1;
		}

		/// <summary>
		/// Gets the index of the next destination.
		/// </summary>
		private int GetNextIndex()
		{
			// Wraps to the first item; for example, index 4 of 5 gives 0.
			if (this.SelectedIndex >= this.dataModel.Length - 1)
			{
				return 0;
			}

			return this.SelectedIndex + 1;
		}

		/// <summary>
		/// Handles the destination browser flick.
		/// </summary>
		private void OnFlick(object sender, Microsoft.Phone.Controls.FlickGestureEventArgs e)
		{
			if (this.transitionInProgress)
			{
				return;
			}

			bool isLandscape = this.IsLandscape();

			// Only horizontal flicks count in portrait and only vertical flicks in landscape; any
			// other flick is ignored.
			if (e.Direction == System.Windows.Controls.Orientation.Horizontal && !isLandscape)
			{
				// A positive velocity moves the items right, revealing the previous destination.
				TransitionDirection transition = e.HorizontalVelocity > 0 ? TransitionDirection.Right : TransitionDirection.Left;

				double previousItemX = (double)this.previousItem.RenderTransform.GetValue(TranslateTransform.XProperty);
				double nextItemX = (double)this.nextItem.RenderTransform.GetValue(TranslateTransform.XProperty);

				// The items rotate if the drag has not already rotated them, or if the neighbour
				// on the incoming side has been dragged past its own off-screen slot.
				if (!this.itemsRelocatedOnDelta
					|| (transition == TransitionDirection.Left
						&& previousItemX < -this.previousItem.Width) || transition == TransitionDirection.Right && nextItemX > this.ActualWidth)
				{
					this.RelocateControls(transition);
				}

				// Reset here so the next gesture starts fresh; FinishTransition then slides the
				// items into place.
				this.itemsRelocatedOnDelta = false;
				this.FinishTransition();
			}
			else if (e.Direction == System.Windows.Controls.Orientation.Vertical)
			{
				if (isLandscape)
				{
					var transition = e.VerticalVelocity > 0 ? TransitionDirection.Down : TransitionDirection.Up;

					double previousItemY = (double)this.previousItem.RenderTransform.GetValue(TranslateTransform.YProperty);
					double nextItemY = (double)this.nextItem.RenderTransform.GetValue(TranslateTransform.YProperty);

					// The same test as in portrait, applied to the Y offsets.
					if (!this.itemsRelocatedOnDelta
						|| (transition == TransitionDirection.Up
							&& previousItemY < -this.previousItem.ActualHeight) || transition == TransitionDirection.Down && nextItemY > this.ActualWidth)
					{
						this.RelocateControls(transition);
					}

					this.itemsRelocatedOnDelta = false;
					this.FinishTransition();
				}
			}
		}

		private void OnAnimationCompleted(object sender, EventArgs e)
		{
			// The slide has finished, so flicks are accepted again and the new selection is
			// announced.
			this.transitionInProgress = false;

			if (this.SelectionChanged != null)
			{
				this.SelectionChanged(this, new EventArgs());
			}
		}

		private void StopTransitions()
		{
			this.previousItem.StopTransition();
			this.nextItem.StopTransition();
			// Halts any running slide so it cannot overwrite the positions that ReorientateItems
			// is about to set.
			this.currentItem.StopTransition();
			this.transitionInProgress = false;
		}
		
		/// <summary>
		/// According to the new orientation, position the items properly.
		/// When this control is not visible, the items do not receive
		/// the orientation changed event, so, we do need to manually
		/// recalculate their position when it becomes visible to the user.
		/// </summary>
		private void ReorientateItems(Microsoft.Phone.Controls.PageOrientation orientation)
		{
			// Also skips the case where orientation changes before any data is bound.
			if (this.IsEmpty)
			{
				return;
			}

			this.ResizeItems();

			if (!this.IsSingleResult)
			{
				this.StopTransitions();
				// The centre item goes back to the origin on both axes, so that no offset from the
				// old orientation remains.
				this.currentItem.RenderTransform.SetValue(TranslateTransform.XProperty, 0.0);
				this.currentItem.RenderTransform.SetValue(TranslateTransform.YProperty, 0.0);

				if (this.IsLandscape())
				{	
					this.previousItem.RenderTransform.SetValue(TranslateTransform.XProperty, 0.0);					
					// In landscape, the neighbours sit one item height above and below, with X
					// cleared.
					this.previousItem.RenderTransform.SetValue(TranslateTransform.YProperty, -this.previousItem.Height);
					this.nextItem.RenderTransform.SetValue(TranslateTransform.XProperty, 0.0);
					this.nextItem.RenderTransform.SetValue(TranslateTransform.YProperty, this.currentItem.Height);
				}
				else
				{
					// In portrait, the neighbours sit one item width to the left and right, with Y
					// cleared.
					this.previousItem.RenderTransform.SetValue(TranslateTransform.YProperty, 0.0);
					this.previousItem.RenderTransform.SetValue(TranslateTransform.XProperty, -this.previousItem.Width);
					this.nextItem.RenderTransform.SetValue(TranslateTransform.YProperty, 0.0);
					this.nextItem.RenderTransform.SetValue(TranslateTransform.XProperty, this.currentItem.Width);
				}
			}
		}

		/// <summary>
		/// Relocates the controls, so it give the illusion that user
		/// is browsing between items(like a carousel)
		/// </summary>
		private void RelocateControls(TransitionDirection direction)
		{
			// The favourite handler follows whichever item becomes the centre one.
			this.currentItem.FavoriteClicked -= this.OnFavoriteClicked;

			DestinationBrowserItem oldPreviousItem, oldCurrentItem;

			// Moving Right or Down reveals the previous item. Previous becomes the centre, the old
			// centre becomes next, and the old next is reused as the new previous. The index steps
			// back, so with 5 items index 0 becomes 4.
			if (direction == TransitionDirection.Right || direction == TransitionDirection.Down)
			{
				oldPreviousItem = this.previousItem;

				oldCurrentItem = this.currentItem;
				this.previousItem = this.nextItem;
				this.currentItem = oldPreviousItem;
				this.nextItem = oldCurrentItem;

				this.SelectedIndex = this.GetPreviousIndex();
			}
			else
			{
				// The mirror case: next becomes the centre, the old centre becomes previous, the
				// old previous is reused as next, and the index steps forward.
				oldPreviousItem = this.nextItem;
				oldCurrentItem = this.currentItem;
				this.nextItem = this.previousItem;
				this.currentItem = oldPreviousItem;
				this.previousItem = oldCurrentItem;

				this.SelectedIndex = this.GetNextIndex();
			}

			this.previousItem.SetFavoritesButtonVisibility(false);
			this.nextItem.SetFavoritesButtonVisibility(false);
			this.currentItem.SetFavoritesButtonVisibility(this.ShowFavoritesButton);
			this.currentItem.FavoriteClicked += this.OnFavoriteClicked;

			// Only the neighbours are rebound, since the new centre item already shows the
			// selected destination.
			this.RebindItems();

			bool isLandscape = this.IsLandscape();

			// The neighbours are placed relative to the centre item's current offset, so nothing
			// jumps in the middle of a drag. With a width of 400 and the new centre at X -190,
			// previous goes to -590 and next to 210, which is where the old centre already is.
			double distance = (double)this.currentItem.RenderTransform.GetValue(
				isLandscape ? TranslateTransform.YProperty : TranslateTransform.XProperty);

			if (isLandscape)
			{
				this.previousItem.RenderTransform.SetValue(TranslateTransform.YProperty, distance - this.previousItem.ActualHeight);
				this.nextItem.RenderTransform.SetValue(TranslateTransform.YProperty, distance + this.currentItem.ActualHeight);
			}
			else
			{
				this.previousItem.RenderTransform.SetValue(TranslateTransform.XProperty, distance - this.previousItem.Width);
				this.nextItem.RenderTransform.SetValue(TranslateTransform.XProperty, distance + this.currentItem.Width);
			}
		}

		/// <summary>
		/// Resizes all controls according to the current orientation state.
		/// </summary>
		private void ResizeItems()
		{
			bool isLandscape = this.IsLandscape();

			// The sizes come from app resources chosen by orientation.
			var width = AppResources.Get<double>(isLandscape ?
				"UI_DestinationBrowserItem_Landscape_Width" :
				"UI_DestinationBrowserItem_Portrait_Width");

			var height = AppResources.Get<double>(isLandscape ?
				"UI_DestinationBrowserItem_Landscape_Height" :
				"UI_DestinationBrowserItem_Portrait_Height");

			if (!this.IsSingleResult)
			{
				// With several results, all three items get the same fixed size, which the slot
				// offsets depend on.
				this.currentItem.Width = this.nextItem.Width = this.previousItem.Width = width;
				this.currentItem.Height = this.nextItem.Height = this.previousItem.Height = height;
			}
			else
			{
				// A lone item only gets minimum sizes, so it may still be larger.
				this.currentItem.MinWidth = width;
				this.currentItem.MinHeight = height;
			}
		}

		/// <summary>
		/// Rebinds the items.
		/// When the controls are relocated, so we rebind each item with their corresponding
		/// ViewModel.
		/// </summary>
		private void RebindItems()
		{
			// Indexes wrap, so at either end of the array the neighbours show the opposite end.
			int nextIndex = this.GetNextIndex();
			int previousIndex = this.GetPreviousIndex();

			this.BindItem(this.previousItem, this.dataModel[previousIndex]);
			this.BindItem(this.nextItem, this.dataModel[nextIndex]);
		}

		/// <summary>
		/// Finishes the transition when drag completed.
		/// </summary>
		private void OnDragCompleted(object sender, EventArgs e)
		{
			// A drag that ends while a slide is running is ignored. Otherwise the relocation flag
			// is reset and the items slide to rest.
			if (!this.transitionInProgress)
			{
				this.itemsRelocatedOnDelta = false;
				this.FinishTransition();
			}
		}

		/// <summary>
		/// Finishes the transition animation.
		/// </summary>
		private void FinishTransition()
		{
			bool isLandscape = this.IsLandscape();
			// Set before sliding; OnAnimationCompleted clears it.
			this.transitionInProgress = true;

			Point point1 = new Point();
			Point point2 = new Point();
			// point2 stays at (0,0), so the centre item returns to the origin, while previous and
			// next go to their off-screen slots.
			Point point3 = new Point();

			if (isLandscape)
			{
				point1.Y = -this.previousItem.ActualHeight;
				point3.Y = this.currentItem.ActualHeight;				
			}
			else
			{
				point1.X = -this.previousItem.ActualWidth;
				point3.X = this.currentItem.ActualWidth;
			}

			this.previousItem.SlideTo(point1);
			this.currentItem.SlideTo(point2);
			this.nextItem.SlideTo(point3);
		}

		private bool IsLandscape()
		{
			// Any value other than these three landscape values is treated as portrait.
			if (this.orientation == Microsoft.Phone.Controls.PageOrientation.Landscape ||
				this.orientation == Microsoft.Phone.Controls.PageOrientation.LandscapeLeft ||
				this.orientation == Microsoft.Phone.Controls.PageOrientation.LandscapeRight)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Relocates each item according to the drag distance.
		/// </summary>
		private void OnDragDelta(object sender, Microsoft.Phone.Controls.DragDeltaGestureEventArgs e)
		{
			if (this.IsLandscape() == false)
			{
				double currentTranslateX = (double)this.currentItem.RenderTransform.GetValue(TranslateTransform.XProperty);
				// The sign of the centre offset picks the direction: a positive X means the
				// previous item is coming in.
				var direction = currentTranslateX > 0 ? TransitionDirection.Right : TransitionDirection.Left;
				// Past half the item width the items rotate. For example, with a width of 400, an
				// X of -210 makes next the centre.
				if (Math.Abs(currentTranslateX) > this.currentItem.Width / 2)
				{
					this.itemsRelocatedOnDelta = true;
					this.RelocateControls(direction);
				}

				double previousTranslateX = (double)this.previousItem.RenderTransform.GetValue(TranslateTransform.XProperty);
				double nextTranslateX = (double)this.nextItem.RenderTransform.GetValue(TranslateTransform.XProperty);

				// Read again because RelocateControls may have swapped which item is the centre.
				currentTranslateX = (double)this.currentItem.RenderTransform.GetValue(TranslateTransform.XProperty);

				// All three items shift by the same change, so they move as one strip.
				this.previousItem.RenderTransform.SetValue(TranslateTransform.XProperty, previousTranslateX + e.HorizontalChange);
				this.currentItem.RenderTransform.SetValue(TranslateTransform.XProperty, currentTranslateX + e.HorizontalChange);
				this.nextItem.RenderTransform.SetValue(TranslateTransform.XProperty, nextTranslateX + e.HorizontalChange);
			}
			else
			{
				// The landscape path is the same logic on the Y axis, using the laid-out height.
				double currentTranslateY = (double)this.currentItem.RenderTransform.GetValue(TranslateTransform.YProperty);
				var direction = currentTranslateY > 0 ? TransitionDirection.Down : TransitionDirection.Up;

				if (Math.Abs(currentTranslateY) > this.currentItem.ActualHeight / 2)
				{
					this.itemsRelocatedOnDelta = true;
					this.RelocateControls(direction);
				}

				double previousTranslateY = (double)this.previousItem.RenderTransform.GetValue(TranslateTransform.YProperty);
				double nextTranslateY = (double)this.nextItem.RenderTransform.GetValue(TranslateTransform.YProperty);
				currentTranslateY = (double)this.currentItem.RenderTransform.GetValue(TranslateTransform.YProperty);

				this.previousItem.RenderTransform.SetValue(TranslateTransform.YProperty, previousTranslateY + e.VerticalChange);
				this.currentItem.RenderTransform.SetValue(TranslateTransform.YProperty, currentTranslateY + e.VerticalChange);
				this.nextItem.RenderTransform.SetValue(TranslateTransform.YProperty, nextTranslateY + e.VerticalChange);
			}
		}
	}
}
