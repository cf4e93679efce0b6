namespace CydeNo.UIComponents
{
    using Microsoft.Phone.Controls;
    using CydeNo.Services.Entities.Place;
    using CydeNo.UIProcess.Commands;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// GuidePivotItem displays an item in the <see cref="GuidePivot"/> control.
    /// </summary>
    public class GuidePivotItem : PivotItem
    {
        /// <summary>
        /// Defines the guide content.
        /// </summary>
        private readonly EditorialContent guide;

        /// <summary>
        /// Defines the list of guide images.
        /// </summary>
        private readonly ImageContent[] pictures;

        /// <summary>
        /// Defines the place this guide refers to.
        /// </summary>
        private readonly Place place;

        /// <summary>
        /// Initializes a new instance of the <see cref="GuidePivotItem"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="images">The images.</param>
        /// <param name="place">The place this guide refers to.</param>
        public GuidePivotItem(EditorialContent content, ImageContent[] images, Place place)
        {
            this.guide = content;
            // The array is stored as passed, so later changes by the caller are visible through
            // Pictures and ViewImage.
            this.pictures = images;
            this.place = place;
        }

        /// <summary>
        /// Gets the guide content.
        /// </summary>
        public EditorialContent Guide
        {
            get
            {
                return this.guide;
            }
        }

        /// <summary>
        /// Gets the guide pictures.
        /// </summary>
        public ImageContent[] Pictures
        {
            get
            {
                return this.pictures;
            }
        }

        /// <summary>
        /// Gets the <see cref="NavigateWebsiteCommand"/> command.
        /// </summary>
        public ICommand VisitWebsiteCommand
        {
            get
            {
                // Every read returns a new command bound to the same place.
                return new NavigateWebsiteCommand(this.place);
            }
        }

        /// <summary>
        /// Gets the <see cref="ViewFullScreenImage"/> command.
        /// </summary>
        public ICommand ViewImage
        {
            get
            {
                return new ViewFullScreenImage(this.Pictures);
            }
        }

        /// <summary>
        /// Overrides Windows Phone's OnApplyTemplate method.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var grid = this.GetTemplateChild("GuideContent") as Grid;
            if (grid != null)
            {
                // The guide grid binds to the editorial content, while the images list binds to
                // this item for Pictures and ViewImage.
                grid.DataContext = this.guide;
            }

            var list = this.GetTemplateChild("ImagesList") as ListBox;
            if (list != null)
            {
                list.DataContext = this;
            }

            // images must not be null. With an empty array the container keeps its template
            // visibility.
            if (this.pictures.Length > 0)
            {
                var images = this.GetTemplateChild("ImagesListContainer") as Grid;
                if (images != null)
                {
                    images.Visibility = System.Windows.Visibility.Visible;
                }
            }

            base.OnApplyTemplate();
        }
    }
}
