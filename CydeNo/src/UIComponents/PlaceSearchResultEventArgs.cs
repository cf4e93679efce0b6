/*
 * Carries one picked place search result to event handlers, exposed read-only through PickedItem
 * and stored exactly as given, including null.
 */
using System;
using CydeNo.Services;
using Entities = CydeNo.Services.Entities;

namespace CydeNo.UIComponents
{
    public class PlaceSearchResultEventArgs : EventArgs
    {
        private readonly Entities.Place.SearchResult result;

        public PlaceSearchResultEventArgs(Entities.Place.SearchResult pickedResult)
        {
            this.result = pickedResult;
        }

        public Entities.Place.SearchResult PickedItem
        {
            get
            {
                return this.result;
            }
        }
    }
}
