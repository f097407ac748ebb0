/*
 * Sends exceptions across a boundary as JSON text with embedded .NET type names and rethrows them
 * on the receiving side. SerializeException writes a $type for every object and blanks
 * InnerException. TryDeserializeExceptionAndThrow checks every $type against IsAllowedType before
 * it rebuilds the object, then throws the result if it is an Exception. Both directions share
 * SerializerSettings, so the reader expects the type names the writer emits.
 */
using System;
using System.Linq;
using PrivaVia.Log;
using PrivaVia.ErrorHandling;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaVia.Product.F2.Common.ErrorHandling
{
    /// <summary>
    /// Serialize and deserialize exceptions.
    /// The exception is serialized as JSON including its type name, and can then be deserialized and rethrown.
    /// </summary>
    public static class ExceptionSerializer
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExceptionSerializer));
        /// <summary>
        /// TypeNameHandling.All writes a $type for every object, and that entry is what lets the
        /// reader rebuild the concrete exception class.
        /// </summary>
        private static JsonSerializerSettings SerializerSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.All,
            CheckAdditionalContent = true
        };

        public static string SerializeException(Exception ex)
        {
            //Try to serialize exception using Json.Net
            var serializedException = JsonConvert.SerializeObject(ex, SerializerSettings);
            var toReturn = JObject.Parse(serializedException);

            //No need to send InnerExceptions - filter them out
            var innerJProperty = toReturn.Property("InnerException");
            if (innerJProperty != null)
            {
                // Keeps the property but nulls its value, so the chain of inner exceptions is not
                // sent.
                innerJProperty.Value = null;
            }

            return toReturn.ToString();          
        }

        /// <summary>
        /// Returns normally when the text is rejected by the type check or rebuilds into something
        /// other than an Exception; otherwise it throws the rebuilt exception.
        /// </summary>
        public static void TryDeserializeExceptionAndThrow(string serializedException, bool showStackTrace)
        {
            try
            {
                //Try to deserialize exception with Json.Net, accepting only type names that belong in a serialized exception
                var token = JToken.Parse(serializedException);
                // Runs before ToObject so that no object of a rejected type is ever created.
                EnsureAllowedTypeNames(token);
                var deserializedException = token.ToObject<object>(JsonSerializer.Create(SerializerSettings));
                
                //If deserialization succeed, throw the exception, otherwise fall through and let the other deserialization standard kick in
                if (deserializedException is Exception exception)
                {
                    ExceptionUtility.TrySetStackTrace(exception, exception.StackTrace);

                    if (showStackTrace) {                    
                        Logger.DebugFormat("Deserialized exception Type = {0}; message ='{1}'\r\n  StackTrace=\r\n  {2}", exception.GetType().ToString(), exception.Message, exception.StackTrace);
                    } else {
                        Logger.DebugFormat("Deserialized exception Type = {0}; message ='{1}'", exception.GetType().ToString(), exception.Message);
                    }

                    throw exception;
                }
            }
            catch (JsonSerializationException e)
            {
                Logger.Debug("Unable to deserialize exception", e);
            }
        }

        private static void EnsureAllowedTypeNames(JToken token)
        {
            if (!(token is JContainer container)) return;
            foreach (var property in container.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                var typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
                // With throwOnError false, an unresolvable name gives null, which is rejected just
                // like a non-string $type.
                var type = typeName == null ? null : Type.GetType(typeName, false);
                if (type == null || !IsAllowedType(type))
                {
                    // Uses the exception type the caller catches, so a rejected payload is logged
                    // and ignored.
                    throw new JsonSerializationException($"Type '{typeName}' is not allowed in a serialized exception.");
                }
            }
        }

        private static bool IsAllowedType(Type type)
        {
            if (type.IsArray) return IsAllowedType(type.GetElementType());
            // List<string> passes, since string is allowed and List is an IEnumerable from the
            // core library; Dictionary<string, object> fails, because object matches no rule.
            if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowedType)) return false;
            return type.IsValueType
                || type == typeof(string)
                || typeof(Exception).IsAssignableFrom(type)
                || type.Assembly == typeof(ExceptionSerializer).Assembly
                || (type.Assembly == typeof(object).Assembly && typeof(System.Collections.IEnumerable).IsAssignableFrom(type));
        }
    }
}
