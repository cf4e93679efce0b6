/*
 * A named list of venue spaces that can return a filtered copy for search and can apply a category
 * filter to every space.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CydeNo.OneWorld.Venue.Dto;
using Space = CydeNo.OneWorld.Venue.Dto.Space;

namespace CydeNo.OneWorld.Venue.ViewModels
{
    public class SpacesViewModel : List<Space>, INotifyPropertyChanged
    {
        // ReSharper disable once EventNeverSubscribedTo.Local
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public List<Space> GetFilteredSpaces(string filter)
        {
            if (!string.IsNullOrEmpty(filter))
            {
                // The filter is lower-cased and trimmed once here. A null or empty filter is
                // passed on unchanged, and Space.IsFilteredSpace decides each match.
                filter                  = filter.ToLowerInvariant().Trim();
            }
            return this.Where(space => space.IsFilteredSpace(filter)).ToList();
        }

        public void UpdateCategoryIdFilter(string categoryId)
        {
            // Each space updates its own visibility for the given category id.
            foreach (Space space in this)
            {
                space.UpdateCategoryVisibility(categoryId);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if ((PropertyChanged != null) && (!string.IsNullOrEmpty(propertyName)))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
