namespace CydeNo.UIComponents
{
	using Microsoft.Phone.Controls;
	using CydeNo.i18n;
	using CydeNo.Services;
	using CydeNo.Services.Entities.Place;
	using CydeNo.UIComponents.Ads;
	using System;
	using System.Collections.Generic;
	using System.Device.Location;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	///<summary>
	///Displays the search results panel.
	///</summary>
	public partial class PlacesBodyContent : UserControl
	{
		/// <summary>
		/// Identifies the Dependency Property "ShowItemDistance"
		/// </summary>
		public static readonly DependencyProperty ShowItemDistanceProperty =
			DependencyProperty.Register("ShowItemDistance", typeof(bool), typeof(PlacesBodyContent), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the Dependency Property "TitleText"
		/// </summary>
		public static readonly DependencyProperty TitleTextProperty =
			DependencyProperty.Register("TitleText", typeof(string), typeof(PlacesBodyContent), new PropertyMetadata(LocalizedResourceStrings.NEARBY_EXPLORE_PANO_TITLE, null));

		/// <summary>
		/// Identifies the Dependency Property "FilterByText"
		/// </summary>
		public static readonly DependencyProperty FilterByTextProperty =
			DependencyProperty.Register("FilterByText", typeof(string), typeof(PlacesBodyContent), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the Dependency Property "FilterTappedCommand"
		/// </summary>
		public static readonly DependencyProperty FilterTappedCommandProperty =
			DependencyProperty.Register("FilterTappedCommand", typeof(ICommand), typeof(PlacesBodyContent), new PropertyMetadata(null));


		/// <summary>
		/// Identifies the Dependency Property "NoResultsText"
		/// </summary>
		public static readonly DependencyProperty NoResultsTextProperty =
			DependencyProperty.Register("NoResultsText", typeof(string), typeof(PlacesBodyContent), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the Dependency Property "NoResultsTextVisibility"
		/// </summary>
		public static readonly DependencyProperty NoResultsTextVisibilityProperty =
			DependencyProperty.Register("NoResultsTextVisibility", typeof(System.Windows.Visibility), typeof(PlacesBodyContent), new PropertyMetadata(System.Windows.Visibility.Collapsed, null));


		/// <summary>
		/// Identifies the Dependency Property "FilterTextVisibility"
		/// </summary>
		public static readonly DependencyProperty FilterTextVisibilityProperty =
			DependencyProperty.Register("FilterTextVisibility", typeof(System.Windows.Visibility), typeof(PlacesBodyContent), new PropertyMetadata(System.Windows.Visibility.Collapsed, null));

		/// <summary>
		/// Identifies the Dependency Property "SearchResults"
		/// </summary>
		public static readonly DependencyProperty SearchResultsProperty =
			DependencyProperty.Register("SearchResults", typeof(IEnumerable<SearchResult>), typeof(PlacesBodyContent), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the Dependency Property "SearchResultTappedCommand"
		/// </summary>
		public static readonly DependencyProperty SearchResultTappedCommandProperty =
			DependencyProperty.Register("SearchResultTappedCommand", typeof(ICommand), typeof(PlacesBodyContent), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the Dependency Property "ErrorStateVisibility"
		/// </summary>
		public static readonly DependencyProperty ErrorStateVisibilityProperty =
			DependencyProperty.Register("ErrorStateVisibility", typeof(Visibility), typeof(PlacesBodyContent), new PropertyMetadata(Visibility.Collapsed, null));

		/// <summary>
		/// Identifies the Dependency Property "AdListTeaserContext"
		/// </summary>
		public static readonly DependencyProperty AdListTeaserContextProperty =
			DependencyProperty.Register("AdListTeaserContext", typeof(ListTeaserContext), typeof(PlacesBodyContent), new PropertyMetadata(null));

		/// <summary>
		/// Identifies the Dependency Property "AdListTeaserVisibility"
		/// </summary>
		public static readonly DependencyProperty AdListTeaserVisibilityProperty =
			DependencyProperty.Register("AdListTeaserVisibility", typeof(Visibility), typeof(PlacesBodyContent), new PropertyMetadata(Visibility.Collapsed));

		/// <summary>
		/// Initializes a new instance of the <see cref="PlacesBodyContent"/> class.
		/// </summary>
		public PlacesBodyContent()
		{
			// InitializeComponent must run first: LayoutRoot and AdListTeaser stay null until the
			// XAML is loaded.
			this.InitializeComponent();
			// Bindings inside the XAML, such as SearchResults and AdListTeaserVisibility, resolve
			// against this control. The context is set on LayoutRoot, not on the control itself,
			// so the control's own DataContext stays free for the parent page's bindings.
			this.LayoutRoot.DataContext = this;
			// Teaser taps reach callers only through ListTeaserTap. This subscription is never
			// removed, so the teaser keeps this control referenced for as long as it lives.
			this.AdListTeaser.TeaserTap += OnTeaserTap;
		}

		/// <summary>
		/// Event is raised when user taps the more button
		/// </summary>
		public event EventHandler ListTeaserTap = delegate { };

		/// <summary>
		/// The original sender (the teaser) is passed on unchanged, not this control.
		/// </summary>
		private void OnTeaserTap(object sender, EventArgs args)
		{
			if (this.ListTeaserTap != null)
			{
				this.ListTeaserTap(sender, args);
			}
		}

		/// <summary>
		/// [component] If True, shows the distance of each item from the current position.
		/// </summary>
		public bool ShowItemDistance
		{
			get
			{
				return (bool)GetValue(ShowItemDistanceProperty);
			}

			set
			{
				SetValue(ShowItemDistanceProperty, value);
			}
		}

		/// <summary>
		/// [component] Gets or sets the text displayed in the banner
		/// </summary>
		public string TitleText
		{
			// The default title is read from the localized resources once, when the static field
			// is initialised, so a later culture change does not update the default.
			get
			{
				return (string)GetValue(TitleTextProperty);
			}

			set
			{
				SetValue(TitleTextProperty, value);
			}
		}

		/// <summary>
		/// [component] Gets or sets the filter text displayed in the banner
		/// </summary>
		public string FilterByText
		{
			get
			{
				return (string)GetValue(FilterByTextProperty);
			}

			set
			{
				SetValue(FilterByTextProperty, value);
			}
		}

		/// <summary>
		/// [component] Gets or sets the text displayed when no search results are returned.
		/// </summary>
		public string NoResultsText
		{
			get
			{
				return (string)GetValue(NoResultsTextProperty);
			}

			set
			{
				SetValue(NoResultsTextProperty, value);
			}
		}

		/// <summary>
		/// [component] Gets sets the object that contains the search results.
		/// </summary>
		public IEnumerable<SearchResult> SearchResults
		{
			get
			{
				// Bound to the ItemsSource of SearchResultList, so setting null empties the list.
				return (IEnumerable<SearchResult>)GetValue(SearchResultsProperty);
			}

			set
			{
				SetValue(SearchResultsProperty, value);
			}
		}

		/// <summary>
		/// [component] Gets or sets the action to do when user clicks the up and down arrows for filtering distance or filtering category.
		/// </summary>
		public ICommand FilterTappedCommand
		{
			get
			{
				return (ICommand)GetValue(FilterTappedCommandProperty);
			}

			set
			{
				SetValue(FilterTappedCommandProperty, value);
			}
		}

		/// <summary>
		/// [component] Gets or sets the action to do when user clicks on the panel representing a Search Result.
		/// </summary>
		public ICommand SearchResultTappedCommand
		{
			get
			{
				return (ICommand)GetValue(SearchResultTappedCommandProperty);
			}

			set
			{
				SetValue(SearchResultTappedCommandProperty, value);
			}
		}

		/// <summary>
		/// [component] Gets or sets the visibility of the "No Results" text block.
		/// </summary>
		public Visibility NoResultsTextVisibility
		{
			get
			{
				// Defaults to Collapsed. It is not derived from SearchResults being empty, so the
				// caller must set it for the no-results text to appear.
				return (Visibility)GetValue(NoResultsTextVisibilityProperty);
			}

			set
			{
				SetValue(NoResultsTextVisibilityProperty, value);
			}
		}

		/// <summary>
		/// [component] Gets or sets the filter text visibility to toggle between Places and Directions
		/// </summary>
		public Visibility FilterTextVisibility
		{
			get
			{
				return (Visibility)GetValue(FilterTextVisibilityProperty);
			}

			set
			{
				SetValue(FilterTextVisibilityProperty, value);
			}
		}

		/// <summary>
		/// [component] Gets or sets the visibility of the error state.
		/// </summary>
		public Visibility ErrorStateVisibility
		{
			get
			{
				// Defaults to Collapsed like the other visibility properties, so the error state
				// stays hidden until a caller sets it.
				return (Visibility)GetValue(ErrorStateVisibilityProperty);
			}

			set
			{
				SetValue(ErrorStateVisibilityProperty, value);
			}
		}

		/// <summary>
		/// Gets and sets the ListTeaser context
		/// </summary>
		public ListTeaserContext AdListTeaserContext
		{
			get
			{
				return (ListTeaserContext)GetValue(AdListTeaserContextProperty);
			}
			set
			{
				SetValue(AdListTeaserContextProperty, value);
			}
		}

		/// <summary>
		/// Gets and sets the visibility of the ListTeaser
		/// </summary>
		public Visibility AdListTeaserVisibility
		{
			get
			{
				// Bound to the teaser's Visibility and defaults to Collapsed. The teaser therefore
				// stays hidden even after AdListTeaserContext is set, until this property is
				// changed.
				return (Visibility)GetValue(AdListTeaserVisibilityProperty);
			}
			set
			{
				SetValue(AdListTeaserVisibilityProperty, value);
			}
		}
	}
}
