using Drive.Pages.Interfaces.FTU;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Drive.Pages.FTU
{
    public partial class MyRouteIntroPage : FrameworkExtensions.ApplicationPage, IMyRouteIntroPage
    {
        //Making FONT_SIZE_MIN even lower could break the UI though
        private const double FONT_SIZE_MIN = 16;

        /// <summary>
        /// Each pass of the loop lowers the font by this many points.
        /// </summary>
        private const double REDUCED_FONT_SIZE = 1;

        /// <summary>
        /// The max desired height of the text in the first view
        /// </summary>
        private const double FIRST_VIEW_MAX_TEXT_HEIGHT = 380;

        public string PageTitle
        {
            set
            {
                pageTitle.Text = value;
            }
        }

        /// <summary>
        /// Handlers are attached straight to the button, so the button is the sender.
        /// </summary>
        public event RoutedEventHandler NextButtonClick
        {
            add
            {
                this.NextButton.Click += value;
            }
            remove
            {
                this.NextButton.Click -= value;
            }
        }

        public MyRouteIntroPage()
        {
            InitializeComponent();

            // We only get the actual text height when the text block has been loaded
            this.FirstViewText.Loaded += FirstViewText_Loaded;
            this.LayoutUpdated += OnPageLayoutUpdated;
        }

        /// <summary>
        /// Gets fired after loading the text block that contains the first
        /// text of the intro view.
        /// </summary>
        private void FirstViewText_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing this handler, so that we won't get called again.
            // The handler was especially added for this adjusting of the text block.
            this.FirstViewText.Loaded -= FirstViewText_Loaded;
            AdjustFirstViewFontSize();
        }

        /// <summary>
        /// This event handler gets called almost every time the UI got loaded and the layout updated, e.g. orientation changes
        /// </summary>
        private void OnPageLayoutUpdated(object sender, EventArgs e)
        {
            // Only try the adjustment once! It will lead to memory problems if we get called continously.
            this.LayoutUpdated -= OnPageLayoutUpdated;
            // This can run after the Loaded adjustment has already run. If the text already fits,
            // the loop does not run at all.
            AdjustFirstViewFontSize();
        }

        private void AdjustFirstViewFontSize()
        {
            // If the text is too high, we should change the font size of the text, so that
            // it doesn't collide with the next button
            double actualTextHeight = this.FirstViewText.DesiredSize.Height;

            // Stops once the text fits or the font drops below FONT_SIZE_MIN. The size is checked
            // before it is reduced, so the last step can go one point under the minimum, e.g. 16
            // becomes 15.
            while (actualTextHeight > FIRST_VIEW_MAX_TEXT_HEIGHT && this.FirstViewText.FontSize >= FONT_SIZE_MIN)
            {
                this.FirstViewText.FontSize -= REDUCED_FONT_SIZE;
                // DesiredSize does not change on its own after a FontSize change, so the text is
                // measured again at its current width. The unbounded height gives the full height
                // of the wrapped text.
                this.FirstViewText.Measure(new Size(this.FirstViewText.ActualWidth, double.PositiveInfinity));

                actualTextHeight = this.FirstViewText.DesiredSize.Height;
            }
        }

        public void GoToState(MyRouteIntroState introState, bool wihtoutAnimation = false)
        {
            // The name must match a VisualState x:Name in the XAML, such as "First", "Last" or
            // "Last_WithoutAnimation".
            string stateName = introState.ToString();

            // Appends the _WithoutAnimation for the non-initial states, if the wihtoutAnimation parameter is true.
            if (wihtoutAnimation && introState != MyRouteIntroState.First)
                stateName += "_WithoutAnimation";

            //This sets the visual state.
            VisualStateManager.GoToState(this, stateName, true);
        }
    }
}
