namespace CydeNo.UIComponents.Helper
{
    using System.Collections.Generic;
    using CydeNo.Services;
    using CydeNo.Services.Entities.Place;
    using CydeNo.i18n;

    /// <summary>
    /// Provides functionality for categories
    /// </summary>
    public class CategoriesHelper
    {
        /// <summary>
        /// Runs once per app domain and builds the shared "all" sentinel, whose Id is an empty
        /// string.
        /// </summary>
        static CategoriesHelper()
        {
            AllCategories = new Category
            {
                Id = string.Empty,
                Title = AppResources.CATEGORY_ALL_UPPERCASE
            };

            // The icon is set only when a place service exists at first use of this type.
            // Otherwise AllCategories keeps no icon for the app's lifetime.
            if (PlaceService.Current != null)
            {
                AllCategories.SetIcon(PlacesApiHelper.CreateServiceIconInfo("all"));
            }
        }

        /// <summary>
        /// The representation of an unspecified category.
        /// </summary>
        public static readonly Category AllCategories;

        private static CategoriesHelper current;

        private readonly Dictionary<string, Category> categories = new Dictionary<string, Category>();

        private CategoriesHelper()
        {
        }

        /// <summary>
        /// Access to the current instance of <see cref="CategoriesHelper"/>
        /// </summary>
        public static CategoriesHelper Current
        {
            get
            {
                // Created on first access and reused after that.
                return current ?? (current = new CategoriesHelper());
            }
        }

        /// <summary>
        /// Returns a string representation of the selected category. If the categoryId is <c>null</c> or <c>string.Empty</c>, a localized representation of "All" is returned.
        /// </summary>
        /// <param name="categoryId">The category</param>
        /// <returns>The text for the category filter.</returns>
        public string GetCategoryFilterString(string categoryId)
        {
            // Null, empty and the AllCategories id all yield the filter prompt text, not the
            // category title.
            if (string.IsNullOrEmpty(categoryId) || categoryId == AllCategories.Id)
            {
                return AppResources.FILTER_SHOW_CATEGORIES;
            }
            else
            {
                Category category = this.GetCategory(categoryId);
                return category != null ? category.Title : AppResources.FILTER_SHOW_CATEGORIES;
            }
        }

        /// <summary>
        /// Returns a category based on the CategoryID. 
        /// </summary>
        /// <param name="id">The Category to receive title for</param>
        /// <returns>The Category to return title.</returns>
        public Category GetCategory(string id)
        {
            // A result from CategoryById, including null, is cached per id and returned later
            // without asking the service again.
            if (id != null && this.categories.ContainsKey(id))
            {
                return this.categories[id];
            }

            if (string.IsNullOrEmpty(id) || id == AllCategories.Id)
            {
                return AllCategories;
            }

            // PlaceService.Current must be non-null here. Only ids that are not empty reach this
            // call.
            var category = PlaceService.Current.CategoryById(id);
            this.categories.Add(id, category);
            return category;
        }

        /// <summary>
        /// Returns a category based on the space. 
        /// </summary>
        /// <param name="space">The space.</param>
        /// <returns>The Category.</returns>
        public Category GetCategory(OneWorld.Venue.Dto.Space space)
        {
            Category category = null;
            // Returns null when space, its Content or its PlaceCategoryId is missing.
            if (null != space && null != space.Content && null != space.Content.PlaceCategoryId)
            {
                category = this.GetCategory(space.Content.PlaceCategoryId);
            }

            return category;
        }
    }
}
