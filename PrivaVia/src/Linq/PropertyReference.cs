/*
 * Wraps a lambda that selects a property or field, exposing the member's name, its dotted member
 * path and its value on a given object.
 */
using System;
using System.Linq.Expressions;

namespace PrivaVia.Linq
{
    public class PropertyReference<T>
    {
        public Expression<Func<T, object>> Function { get; set; }
        public PropertyReference(Expression<Func<T, object>> function) { Function = function; }

        public static implicit operator Expression<Func<T, object>>(PropertyReference<T> p)
        {
            return p.Function;
        }

        public string GetName()
        {
            var memberExpression = ConvertFunctionToMemberExpression();
            return memberExpression.Member.Name;
        }

        MemberExpression ConvertFunctionToMemberExpression()
        {
            MemberExpression memberExpression;
            // Value-type members are boxed to object, which wraps the access in a Convert node;
            // the cast below fails if that operand is not a member access.
            if (Function.Body is UnaryExpression unanryExpression) // the expression is like x=> (object)obj.Property
                memberExpression = (MemberExpression)unanryExpression.Operand;
            else if (Function.Body is MemberExpression) // the expression is like x=> obj.Property
                memberExpression = (MemberExpression)Function.Body;
            else
                throw new ApplicationException("Unable to determine name of property");
            return memberExpression;
        }

        public string GetFullName()
        {
            var memberExpression = ConvertFunctionToMemberExpression();
            string path = "";
            var me = memberExpression;
            bool firstLoop = true;
            // Walks from the outermost member inward, prefixing names until the expression is the
            // parameter: x => x.Address.City gives "Address.City", while GetName gives "City".
            while (me.Expression is MemberExpression)
            {
                path = me.Member.Name + (firstLoop ? "" : ".") + path;
                me = (MemberExpression)me.Expression;
                firstLoop = false;
            }
            path = me.Member.Name + (firstLoop ? "" : ".") + path;
            return path;
        }

        public object GetValue(T obj)
        {
            // The expression is compiled again on every call.
            return Function.Compile()(obj);
        }
    }
}
