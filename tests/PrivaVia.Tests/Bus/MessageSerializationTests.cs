/*
 * Reflects over the assembly holding BusDriver for every public, concrete, non-generic class with
 * a parameterless constructor in the listed namespaces. It builds a filled sample of each and
 * sends it through the bus's JsonNetSerializer and back. A type fails if it returns as another
 * type, if its Newtonsoft JSON differs from the sample's, or if either step throws. All failures
 * are gathered into one assertion message.
 */
using System.Collections;
using Newtonsoft.Json;
using PrivaVia.Rebus;
using Rebus.Messages;
using Xunit;

namespace PrivaVia.Tests.Bus
{
    public class MessageSerializationTests
    {
        /// <summary>
        /// The namespaces of the message parts.
        /// </summary>
        static readonly string[] MessageNamespaces =
        {
            "PrivaVia.F2.Artifacts.RebusMessages", "PrivaVia.F2.BOMConnector.Messages", "PrivaVia.F2.DistributedRequisitions.Messages",
            "PrivaVia.F2.DossierDispatch.RebusMessages", "PrivaVia.F2.Messages", "PrivaVia.F2.NgDP.RebusMessages", "PrivaVia.F2.SignalRMessages",
            "PrivaVia.Rebus.CacheSynchronizer", "DigitalMail.Messages", "OutputManager.Messages", "PushService.Common", "PushService.Messages",
        };

        /// <summary>
        /// Ignores reference loops so that serializing a graph which points back to itself does not
        /// throw during comparison.
        /// </summary>
        static readonly JsonSerializerSettings Comparison = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        /// <summary>
        /// Matches the namespace itself or a child namespace, but not a sibling sharing its prefix.
        /// For PrivaVia.F2.Messages, PrivaVia.F2.Messages.Sub matches and PrivaVia.F2.MessagesX
        /// does not. A type with no namespace gives null, which does not equal true.
        /// </summary>
        static bool InNamespace(Type t, string n) => t.Namespace == n || t.Namespace?.StartsWith(n + ".") == true;

        [Fact]
        public void Every_message_class_comes_out_of_the_bus_serializer_as_it_went_in()
        {
            var messageTypes = typeof(BusDriver).Assembly.GetTypes()
                .Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && !t.IsGenericTypeDefinition && t.GetConstructor(Type.EmptyTypes) != null
                            && MessageNamespaces.Any(n => InNamespace(t, n)))
                .ToList();
            // Every listed namespace must yield at least one type, so an entry that matches
            // nothing fails the test instead of quietly testing nothing.
            Assert.All(MessageNamespaces, n => Assert.Contains(messageTypes, t => InNamespace(t, n)));

            var failed = new List<string>();
            var serializer = new JsonNetSerializer();
            foreach (var type in messageTypes)
            {
                // Built outside the try, so an exception while building a sample stops the test
                // rather than being listed.
                var sample = Sample(type, 0);
                try
                {
                    // The body is wrapped in a message with empty headers, and .Result blocks
                    // until each serializer task has finished.
                    var sent = serializer.Serialize(new Message(new Dictionary<string, string>(), sample)).Result;
                    var back = serializer.Deserialize(sent).Result.Body;
                    // Comparing JSON texts compares every serialized field without relying on the
                    // message types overriding Equals.
                    if (back.GetType() != type || JsonConvert.SerializeObject(back, Comparison) != JsonConvert.SerializeObject(sample, Comparison))
                        failed.Add(type.FullName);
                }
                catch (Exception e)
                {
                    // GetBaseException unwraps the AggregateException that .Result throws, down to
                    // the root message.
                    failed.Add(type.FullName + " (" + e.GetBaseException().Message + ")");
                }
            }

            Assert.True(failed.Count == 0, string.Join(", ", failed));
        }

        /// <summary>
        /// An instance with every settable property filled, nested objects and lists included.
        /// </summary>
        static object Sample(Type type, int depth)
        {
            // Builds a sample by type. Nullable<T> is filled as T, and strings, bools, dates and
            // Guids get fixed values. Enums, primitives, arrays, typed ids, lists and plain
            // classes follow below, each nested value one level deeper.
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) return Sample(underlying, depth);
            if (type == typeof(string)) return "text";
            if (type == typeof(bool)) return true;
            if (type == typeof(DateTime)) return new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            if (type == typeof(Guid)) return new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
            // Takes the highest value Enum.GetValues returns, so the sample differs from the zero
            // default whenever the enum has a nonzero member. An enum with no members falls back
            // to its zero value.
            if (type.IsEnum) { var values = Enum.GetValues(type); return values.Length > 0 ? values.GetValue(values.Length - 1) : Activator.CreateInstance(type); }
            // Each primitive and decimal gets 7 converted to the target type, for example 7.0 for
            // a double.
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(7, type);
            if (type.IsArray)
            {
                // A one-element array whose element is filled one level deeper.
                var array = Array.CreateInstance(type.GetElementType(), 1);
                array.SetValue(Sample(type.GetElementType(), depth + 1), 0);
                return array;
            }
            // A typed id (such as MeetingId) has only a constructor taking its value.
            var valueConstructor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1);
            // Used only when there is no parameterless constructor and the depth is at most 3. The
            // single argument is itself filled one level deeper.
            if (depth <= 3 && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) == null && valueConstructor != null)
                return valueConstructor.Invoke(new[] { Sample(valueConstructor.GetParameters()[0].ParameterType, depth + 1) });
            // Depth counts from 0 for the message, so a property of a property of a property sits
            // at 3 and anything at depth 4 is cut off. Past that depth, or for abstract types or
            // types with no usable constructor, references become null and value types their
            // default. This stops recursion in self-referencing types.
            if (depth > 3 || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return type.IsValueType ? Activator.CreateInstance(type) : null;

            var instance = Activator.CreateInstance(type);
            // A generic list gets one filled element of its type argument.
            if (instance is IList list && type.IsGenericType)
            {
                list.Add(Sample(type.GetGenericArguments()[0], depth + 1));
                return instance;
            }
            // Other collections, such as dictionaries, are left empty.
            if (instance is IEnumerable) return instance;
            // Fills only public properties that have a public setter and no index parameters.
            foreach (var property in type.GetProperties().Where(p => p.GetSetMethod() != null && p.GetIndexParameters().Length == 0))
                property.SetValue(instance, Sample(property.PropertyType, depth + 1));
            return instance;
        }
    }
}
