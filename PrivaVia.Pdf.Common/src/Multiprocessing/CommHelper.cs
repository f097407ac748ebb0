/*
 * Moves objects between processes as length-prefixed JSON messages. SerializeWithLength turns an
 * object into UTF-8 JSON and writes a 4-byte length ahead of it. BeginReadSerializedWithLength
 * reads one such message asynchronously and hands the rebuilt object to a callback. Both use one
 * static Newtonsoft serializer that writes type names where needed and, when reading, accepts only
 * types that pass CommTypeBinder's allowlist. Two read-only converters rebuild log4net Level and
 * LocationInfo values, and StreamEndRead supplies the reader's byte counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using PrivaVia.Utility;
using HexUtility = PrivaVia.Utility.HexUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace PrivaVia.Pdf.Common.Multiprocessing {

    internal class CommHelper {
        /// <summary>
        /// When this app setting is on, both directions write a hex dump of every message to Trace.
        /// </summary>
        static readonly AppSetting<bool> PdfCommTrace = new AppSetting<bool>("Pdf.CommTrace");
        /// <summary>
        /// Built once and shared by every write and read, so both ends use the same settings,
        /// binder and converters.
        /// </summary>
        static readonly JsonSerializer Serializer = CreateSerializer();

        static JsonSerializer CreateSerializer() {
            // TypeNameHandling.Auto writes a $type name wherever the runtime type differs from the
            // declared one. Because the root is serialized as object, any non-primitive message
            // carries its type name, which the reader resolves through the binder.
            // CheckAdditionalContent makes trailing data after the JSON value an error.
            var s = JsonSerializer.CreateDefault(new JsonSerializerSettings {
                TypeNameHandling = TypeNameHandling.Auto,
                Binder = new CommTypeBinder(),
                CheckAdditionalContent = true
            });
            s.Converters.Add(new Log4NetLevelJsonConverter());
            s.Converters.Add(new Log4NetLocationInfoJsonConverter());
            return s;
        }

        private sealed class CommTypeBinder : DefaultSerializationBinder {
            /// <summary>
            /// Resolves the $type name in the normal way and then refuses it unless IsAllowed
            /// passes. An unresolved name is refused the same way, so the read fails with
            /// JsonSerializationException and the exception reaches onError.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) {
                var type = base.BindToType(assemblyName, typeName);
                if (type == null || !IsAllowed(type)) throw new JsonSerializationException("Type not permitted: " + typeName);
                return type;
            }

            /// <summary>
            /// Checks recursively: an array is judged by its element type, and a closed generic
            /// first by each type argument. It then passes only if its definition is
            /// Nullable&lt;&gt; or public in System.Collections.Generic; otherwise it falls through
            /// to the checks below. For example, List&lt;Guid&gt; passes.
            /// </summary>
            static bool IsAllowed(Type t) {
                if (t.IsArray) return IsAllowed(t.GetElementType());
                if (t.IsGenericType && !t.IsGenericTypeDefinition) {
                    foreach (var a in t.GetGenericArguments()) {
                        if (!IsAllowed(a)) return false;
                    }
                    var def = t.GetGenericTypeDefinition();
                    if (def == typeof(Nullable<>) || (def.IsPublic && def.Namespace == "System.Collections.Generic")) return true;
                }
                // Primitives, enums, strings and the listed value types pass, as does any
                // Exception subtype, so errors can be carried inside messages.
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                    || t == typeof(TimeSpan) || t == typeof(Guid) || typeof(Exception).IsAssignableFrom(t)) return true;
                var ns = t.Namespace ?? "";
                // Every other type passes only by namespace: PrivaVia and its sub-namespaces,
                // non-generic System.Collections, and log4net with its sub-namespaces.
                return ns == "PrivaVia" || ns.StartsWith("PrivaVia.", StringComparison.Ordinal) || ns == "System.Collections"
                    || ns == "log4net" || ns.StartsWith("log4net.", StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Serializes the whole object into memory first, so the length is known before any byte is
        /// written.
        /// </summary>
        public static void SerializeWithLength(Stream remoteStream, object o, string traceMsg = null) {
            var sb = new StringBuilder(256);
            var tw = new StringWriter(sb, CultureInfo.InvariantCulture);
            using (var jw = new JsonTextWriter(tw)) {
                Serializer.Serialize(jw, o, typeof(object));
            }
            byte[] data = Encoding.UTF8.GetBytes(tw.ToString());
            var stream = new MemoryStream(data);
            stream.Position = 0;
            // The prefix uses BitConverter's machine byte order, and the reader decodes it with
            // the same class, so both ends must share that order. For example, a 300-byte payload
            // is preceded by the 4 bytes of int 300.
            var lenData = BitConverter.GetBytes((int)stream.Length);
            if (PdfCommTrace) {
                Trace.WriteLine(string.Format("Writing {0} object. {1}. Length: {2}, Data: {3}", o != null ? o.GetType().FullName : "<null>", traceMsg, stream.Length, HexUtility.ByteArrayToHex(data, 0, data.Length)));
            }
            // The lock keeps one message's prefix and payload together when several threads write
            // to the same stream. Other writers must lock the same object.
            lock (remoteStream) {
                remoteStream.Write(lenData, 0, 4);
                stream.CopyTo(remoteStream);
            }
        }

        /// <summary>
        /// Reads exactly one message (length, then payload) and calls callback once with the
        /// object. A caller that wants the next message must call again. Read and deserialization
        /// failures go to onError instead of callback.
        /// </summary>
        public static void BeginReadSerializedWithLength(Stream stream, Action<object> callback, Action<Exception> onError, string traceMsg = null) {
            var lenBuf = new byte[4];
            byte[] dataBuf = null;
            int totalRead = 0;
            int dataLen = -1;
            AsyncCallback readLen = null;
            AsyncCallback readData = null;
            // BeginRead may return fewer than 4 bytes, so this re-reads into the rest of lenBuf
            // until all 4 have arrived. totalRead is shared with readData through the closure and
            // is reset before the payload is read.
            readLen = ar => {
                try {
                    totalRead += StreamEndRead(stream, ar);
                    if (totalRead < 4) {
                        stream.BeginRead(lenBuf, totalRead, 4 - totalRead, readLen, null);
                    } else {
                        dataLen = BitConverter.ToInt32(lenBuf, 0);
                        if (PdfCommTrace) {
                            Trace.WriteLine(string.Format("Read length {0}. {1}.", dataLen, traceMsg));
                        }
                        totalRead = 0;
                        dataBuf = new byte[dataLen];
                        stream.BeginRead(dataBuf, 0, dataLen, readData, null);
                    }
                } catch (Exception ex) {
                    onError(ex);
                }
            };
            // Loops the same way over the payload. For example, with dataLen 120 and a first read
            // of 50, the next read asks for 70 bytes at offset 50.
            readData = ar => {
                object o = null;
                bool isReady = false;
                try {
                    totalRead += StreamEndRead(stream, ar);
                    if (totalRead < dataLen) {
                        stream.BeginRead(dataBuf, totalRead, dataLen - totalRead, readData, null);
                    } else {
                        totalRead = 0;
                        dataLen = -1;
                        if (PdfCommTrace) {
                            Trace.WriteLine(string.Format("Received data ({0}): {1}", traceMsg, HexUtility.ByteArrayToHex(dataBuf)));
                        }
                        var jsonString = Encoding.UTF8.GetString(dataBuf);
                        using (var jr = new JsonTextReader(new StringReader(jsonString))) {
                            // Deserializes as object, so the writer's $type name chooses the type,
                            // subject to CommTypeBinder.
                            o = Serializer.Deserialize(jr, typeof(object));
                        }
                        dataBuf = null;
                        isReady = true;
                    }
                } catch (Exception ex) {
                    onError(ex);
                    return;
                }
                // Callback runs outside the try, so an exception it throws is not reported through
                // onError.
                if (isReady) {
                    callback(o);
                }
            };
            stream.BeginRead(lenBuf, 0, 4, readLen, null);
        }

        /// <summary>
        /// Ends a read and returns its byte count. A count of zero is treated as an error rather
        /// than end of data, so a message cut short stops with InvalidDataException.
        /// </summary>
        static int StreamEndRead(Stream stream, IAsyncResult ar) {
            int numRead = 0;
            try {
                numRead = stream.EndRead(ar);
            } catch (ArgumentException) {
                var type = ar.GetType();
                if (type.Name != "PipeStreamAsyncResult") throw;
                bool fail = false;
                try {
                    var numBytesField = type.GetField("_numBytes", BindingFlags.Instance | BindingFlags.NonPublic);
                    numRead = (int)numBytesField.GetValue(ar);
                } catch {
                    fail = true;
                }
                if (fail) throw;
            }
            if (numRead == 0) throw new InvalidDataException("Data truncated and pipe is broken");
            return numRead;
        }
    }

    /// <summary>
    /// This type exists solely to allow this assembly to build an extension method for a type in another assembly that
    /// they both know about.
    /// </summary>
    public static class SlaveInfoExtensions {
        /// <summary>
        /// Returns null instead of throwing when reading the id fails for any reason.
        /// </summary>
        public static int? TryGetPid(this ISlaveInfo slaveInfo) {
            try {
                return slaveInfo.SlaveProcess.Id;
            } catch {
                return null;
            }
        }
    }

    /// <summary>
    /// Read-only: because CanWrite is false, writing uses default serialization. Reading rebuilds
    /// Level through its constructor from Name, Value and DisplayName. Value goes through int.Parse
    /// on its string form, so a non-integer value throws.
    /// </summary>
    internal class Log4NetLevelJsonConverter : JsonConverter {
        public override bool CanConvert(Type objectType) { return objectType == typeof(log4net.Core.Level); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            var obj = JObject.Load(reader);
            var name = (string)obj["Name"];
            var value = int.Parse((string)obj["Value"]);
            var displayName = (string)obj["DisplayName"];
            return new log4net.Core.Level(value, name, displayName);
        }

        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Works the same way for LocationInfo. Note that the constructor takes the method name before
    /// the file name, in a different order from the reads above it.
    /// </summary>
    internal class Log4NetLocationInfoJsonConverter : JsonConverter {
        public override bool CanConvert(Type objectType) { return objectType == typeof(log4net.Core.LocationInfo); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            var obj = JObject.Load(reader);
            var className = (string)obj["ClassName"];
            var fileName = (string)obj["FileName"];
            var lineNumber = (string)obj["LineNumber"];
            var methodName = (string)obj["MethodName"];
            return new log4net.Core.LocationInfo(className, methodName, fileName, lineNumber);
        }

        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
    }

}
