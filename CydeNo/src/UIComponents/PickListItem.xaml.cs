// --------------------------------------------------------------------------
// <summary>
//   This class implements each member of the PickList used when picking from ALS data lists (Country, State, City, etc)
// </summary>
// --------------------------------------------------------------------------
namespace CydeNo.UIComponents
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// The picklist item
    /// </summary>
    public partial class PickListItem
    {
        /// <summary>
        /// The text string property
        /// </summary>
        public static readonly DependencyProperty TextStringProperty =
            DependencyProperty.Register(
            "TextString",
            typeof(string),
            typeof(PickListItem),
            new PropertyMetadata(null));

        /// <summary>
        /// The query string property
        /// </summary>
        public static readonly DependencyProperty QueryStringProperty =
            DependencyProperty.Register(
            "QueryString",
            typeof(string),
            typeof(PickListItem),
            new PropertyMetadata(OnQueryStringChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="PickListItem" /> class.
        /// </summary>
        public PickListItem()
        {
            this.InitializeComponent();

            // Lets the XAML bindings of this item resolve against the item itself.
            this.LayoutRoot.DataContext = this;
        }

        /// <summary>
        /// Gets or sets the TextString property
        /// </summary>
        /// <value>
        /// The text string.
        /// </value>
        public string TextString
        {
            get
            {
                return (string)this.GetValue(TextStringProperty);
            }

            set
            {
                this.SetValue(TextStringProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the search query
        /// </summary>
        /// <value>
        /// The query.
        /// </value>
        public string QueryString
        {
            get
            {
                return (string)this.GetValue(QueryStringProperty);
            }

            set
            {
                this.SetValue(QueryStringProperty, value);
            }
        }

        /// <summary>
        /// This method is called when the value of the QueryString DependecyProperty changes
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Event data for dependency property changed events</param>
        private static void OnQueryStringChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Only a QueryString change redraws the text, using TextString as it is at that
            // moment. Set TextString first: changing it alone does not redraw.
            PickListItem pickListItem = sender as PickListItem;
            if (pickListItem != null)
            {
                pickListItem.HighlightSearchSuggestions(pickListItem.TextString, args.NewValue as string);
            }
        }

        /// <summary>
        /// Highlights the search suggestions, i.e. the portion of the PlaceInfo TextString
        /// that was inputed into the search field
        /// </summary>
        /// <param name="workString">TextString of the PLaceInfo</param>
        /// <param name="searchString">QUery string in the search field</param>
        private void HighlightSearchSuggestions(string workString, string searchString)
        {
            // assume TextString has been initialized
            int[] highlights = PlaceInfoHelper.FindHighlights(workString, searchString);

            // Cleared first so repeated query changes replace the runs instead of appending to
            // them.
            this.ListText.Inlines.Clear();

            // highlights[0] is used as the start index and highlights[1] as the match length.
            // Example: "Berlin Mitte" with {7, 3} gives "Berlin ", then "Mit" in the accent color,
            // then "te". Fewer than two entries show the whole text unhighlighted.
            if (highlights.Length > 1)
            {
                // split into three portions
                this.AddToInlineText(this.ListText, workString.Substring(0, highlights[0]), false);
                this.AddToInlineText(this.ListText, workString.Substring(highlights[0], highlights[1]), true);
                this.AddToInlineText(this.ListText, workString.Substring(highlights[0] + highlights[1]), false);
            }
            else
            {
                this.AddToInlineText(this.ListText, workString, false);
            }
        }

        /// <summary>
        /// Adds the Inline element to the passed
        /// TextBlock control
        /// </summary>
        /// <param name="block">A TextBlock to add the text to</param>
        /// <param name="chunk">The portion of TExt that needs to be added</param>
        /// <param name="addColor">Whether the HighLight color must be added or not</param>
        private void AddToInlineText(TextBlock block, string chunk, bool addColor)
        {
            // Empty chunks, such as the prefix of a match at index 0, add no Run.
            if (block == null || chunk == string.Empty) return;

            Run inlineChunk = new Run();
            inlineChunk.Text = chunk;

            if (addColor)
            {
                SolidColorBrush b = new SolidColorBrush();

                // The accent color is read on each call, and each highlighted run gets its own new
                // brush.
                b.Color = (Color)Application.Current.Resources["PhoneAccentColor"];
                inlineChunk.Foreground = b;
            }

            block.Inlines.Add(inlineChunk);
        }
    }
}
