/*
 * Exposes text-suggestion event data to managed callers: the same args go to the base class, and a
 * typed reference is kept here so Results can read the suggestions.
 */
using System.Collections.Generic;

using Nokia.CALTATO;
using CydeNo;

namespace CydeNo.Extensions
{
    public sealed class ManagedTextSuggestionEventArgs : ManagedPlaceRequestEventArgs
    {
        private readonly TextSuggestionEventArgs args;

        internal ManagedTextSuggestionEventArgs(TextSuggestionEventArgs args) : base(args)
        { 
            this.args = args;
        }

        /// <summary>
        /// Gets the outcome of the object being processed.
        /// </summary>
        public IReadOnlyList<string> Results
        {
            get { return args.Results; }
        }
    }
}
