/*
 * Wraps a native category filter and converts between managed and native categories as they are
 * added, removed or listed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedCategoryFilter
    {
        readonly CategoryFilter filter;

        public ManagedCategoryFilter() : this(new CategoryFilter()) { }

        internal ManagedCategoryFilter(CategoryFilter filter)
        {
            this.filter = filter;
        }

        public IReadOnlyList<ManagedCategory> Categories
        {
            // A read-only snapshot of new wrappers; changes go through Add and Remove, not through
            // this list.
            get { return filter.Categories.Select(x => new ManagedCategory(x)).ToList(); }
        }

        internal CategoryFilter CategoryFilter
        {
            get { return filter; }
        }

        public void Add(ManagedCategory value)
        {
            // Unwraps through ManagedCategory.Category; a null value throws NullReferenceException
            // before the native filter is called.
            filter.Add(value.Category);
        }

        public void Remove(ManagedCategory value)
        {
            filter.Remove(value.Category);
        }
    }
}
