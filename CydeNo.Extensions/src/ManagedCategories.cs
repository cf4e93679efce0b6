/*
 * Provides managed access to a native category catalogue: fixed top-level categories, creating a
 * category from an identifier, finding the nearest supported language, and restoring a category
 * from a stored state string. Each category property builds a new ManagedCategory around whatever
 * the native catalogue returns, so repeated reads give distinct wrappers.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedCategories
    {
        private readonly Nokia.CALTATO.Categories categories;

        /// <summary>
        /// Creates its own native catalogue; the internal constructor wraps one supplied by other
        /// code in this assembly.
        /// </summary>
        public ManagedCategories() : this(new Nokia.CALTATO.Categories()) {}

        internal ManagedCategories(Nokia.CALTATO.Categories categories)
        {
            this.categories = categories;
        }

        public ManagedCategory Accommodation
        {
            get { return new ManagedCategory(categories.Accommodation); }
        }

        public ManagedCategory AdministrativeAreasBuildings
        {
            get { return new ManagedCategory(categories.AdministrativeAreasBuildings); }
        }

        public ManagedCategory EatDrink
        {
            get { return new ManagedCategory(categories.EatDrink); }
        }

        public ManagedCategory GoingOut
        {
            get { return new ManagedCategory(categories.GoingOut); }
        }

        public ManagedCategory LeisureOutdoor
        {
            get { return new ManagedCategory(categories.LeisureOutdoor); }
        }

        public ManagedCategory NaturalGeographical
        {
            get { return new ManagedCategory(categories.NaturalGeographical); }
        }

        public ManagedCategory RootCategory
        {
            get { return new ManagedCategory(categories.RootCategory); }
        }

        public ManagedCategory Shopping
        {
            get { return new ManagedCategory(categories.Shopping); }
        }

        public ManagedCategory SightsMuseums
        {
            get { return new ManagedCategory(categories.SightsMuseums); }
        }

        public ManagedCategory Transport
        {
            get { return new ManagedCategory(categories.Transport); }
        }

        /// <summary>
        /// Passes the identifier through unchanged and wraps the native result; this method does
        /// not check whether the identifier is known.
        /// </summary>
        public ManagedCategory CreateCategory(
            String identifier)
        {
            return new ManagedCategory(categories.CreateCategory(identifier));
        }

        public String GetNearestSupportedLanguage(
            String language)
        {
            return categories.GetNearestSupportedLanguage(language);
        }

        /// <summary>
        /// The state string is the kind of value ManagedCategory.StoreState returns. The native
        /// call rebuilds a category from it, and the result is wrapped.
        /// </summary>
        public ManagedCategory RestoreCategory(
            String state)
        {
            return new ManagedCategory(categories.RestoreCategory(state));
        }
    }
}
