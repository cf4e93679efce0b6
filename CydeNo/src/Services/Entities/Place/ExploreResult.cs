using System.ComponentModel;

namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Class that contains the Explore search result
    /// </summary>
    public class ExploreResult : Link, INotifyPropertyChanged
    {
        /// <summary>
        /// Constant url filter ending
        /// </summary>
        public const string FilterUrlEnding = ".wp8.filter.png";

        /// <summary>
        /// Title overrides Link.Title with its own backing field, so that setting it raises
        /// PropertyChanged.
        /// </summary>
        private string title;

        /// <summary>
        /// Title of the result
        /// </summary>
        public override string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Category associated with place
        /// </summary>
        public Category Category { get; set; }

        /// <summary>
        /// Weishfactor of the explore result
        /// </summary>
        public double Weight { get; set; }
        
        /// <summary>
        /// Gets or sets icon base url.
        /// </summary>
        public string IconBaseUrl { get; set; }

        /// <summary>
        /// INotify event propagation
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property changed event propagation
        /// </summary>
        /// <param name="propertyName">Property name</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised when no handler is subscribed. Only the Title setter calls this
            // method.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
