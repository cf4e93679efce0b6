namespace Drive.Entities
{
    /// <summary>
    /// One past search term; the three highlight parts split it around the text being typed.
    /// </summary>
    public class SearchHistoryItem
    {
        private readonly string text;

        public SearchHistoryItem(string text)
        {
            this.text = text;
            Reset();
        }

        public string PreHighlight { get; set; }
        public string Highlight { get; set; }
        public string PostHighlight { get; set; }

        /// <summary>
        /// Shows the whole term with nothing highlighted.
        /// </summary>
        public void Reset()
        {
            PreHighlight = text;
            Highlight = string.Empty;
            PostHighlight = string.Empty;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
