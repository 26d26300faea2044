/*
 * Reads the member name from a lambda whose body is a member access, such as () => order.Total or
 * o => o.Total. A null expression gives null.
 */
using System.Linq.Expressions;

namespace System.Linq.Expressions
{
    public static class ExpressionExtensions
    {
        public static string GetPropertyName<T>(this Expression<Func<T>> exp)
        {
            if (exp == null) return null;
            // Any other body, such as a method call or a constant, makes this cast throw
            // InvalidCastException.
            var body = (MemberExpression)exp.Body;
            return body.Member.Name;
        }

        public static string GetPropertyName<TObject, TResult>(Expression<Func<TObject, TResult>> exp)
        {
            if (exp == null) return null;
            var body = (MemberExpression)exp.Body;
            return body.Member.Name;
        }

        /// <summary>
        /// Method to get property name from the expression. Works only for Object and not basic type int or string..
        /// </summary>
        /// <typeparam name="TObject"></typeparam>
        /// <param name="exp"></param>
        /// <returns></returns>
        public static string GetPropertyName<TObject>(Expression<Func<TObject, object>> exp)
        {
            if (exp == null)
                return null;
            // Converting a value-type property to object wraps the access in a Convert node, as in
            // o => o.Count, so the member is read from that node's operand.
            if (exp.Body is UnaryExpression)
                return ((MemberExpression)((UnaryExpression)exp.Body).Operand).Member.Name;

            return ((MemberExpression)exp.Body).Member.Name;
        }
    }
}
