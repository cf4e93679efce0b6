/*
 * Wraps a native category with read access to its identity, icon and child tree, and lets its
 * state be stored as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedCategory
    {
        readonly ICategory category;

        /// <summary>
        /// Internal only, so callers outside this assembly get categories from ManagedCategories,
        /// filters or results and cannot construct one.
        /// </summary>
        internal ManagedCategory(ICategory category)
        {
            this.category = category;
        }

        public IReadOnlyList<ManagedCategory> Children
        {
            // Wraps each child one level deep into a new list on every read; a child's own
            // children are wrapped only when its Children is read.
            get { return category.Children.Select(x => new ManagedCategory(x)).ToList(); }
        }

        public ManagedIconInfo IconInfo
        {
            get { return category.IconInfo != null ? new ManagedIconInfo(category.IconInfo) : null; }
        }

        public String Id
        {
            get { return category.Id; }
        }

        public String Name
        {
            get { return category.Name; }
        }

        internal ICategory Category
        {
            get { return category; }
        }

        public String StoreState()
        {
            return category.StoreState();
        }
    }
}
