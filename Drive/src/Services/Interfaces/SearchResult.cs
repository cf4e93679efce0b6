#region Using directives

using Nokia.CALTATO;
using System;

#endregion

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// It contains relevant data about the results of the search.
    /// </summary>
    /// <typeparam name="T">Type of the result</typeparam>
    public class SearchResult<T>
    {
        /// <summary>
        /// Query term related to current result.
        /// (useful for suggestions)
        /// </summary>
        public String Query { get; set; }
        /// <summary>
        /// A field, unlike the other members.
        /// </summary>
        public SearchDoneError Error;

        /// <summary>
        /// Local request id, useful to know if the results of the search matches with a specific request
        /// </summary>
        public string RequestId { get; set; }

        public T[] SearchResults { get; set; }
    }
}
