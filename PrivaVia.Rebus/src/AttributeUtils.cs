using System.Reflection;
using Rebus.Pipeline;

namespace PrivaVia.Rebus
{
    public static class AttributeUtils
    {
        /// <summary>
        /// The attribute on the class of the message being handled, or null when the class has none.
        /// </summary>
        public static T GetMessageAttribute<T>(IMessageContext context) where T : System.Attribute
        {
            return context.Message?.Body?.GetType().GetCustomAttribute<T>();
        }
    }
}
