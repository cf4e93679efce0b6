using System;
using System.Linq.Expressions;

namespace HERE.Common
{
    /// <summary>
    /// Helpers on class members.
    /// </summary>
    public static class ClassHelper
    {
        /// <summary>
        /// Returns the name of the member an expression such as () =&gt; this.Title reads.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T>> expression)
        {
            var body = expression.Body;
            // A value-type member read as object comes wrapped in a conversion.
            var unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member.Name;
        }
    }
}
