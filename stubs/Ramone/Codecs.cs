// A small replacement for Ramone, written from the project's calls: codecs that read response
// bodies into objects and write request bodies, chosen by data type and media type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Ramone.IO;
using Ramone.MediaTypes.FormUrlEncoded;
using Ramone.MediaTypes.Json;
using Ramone.MediaTypes.MultipartFormData;
using Ramone.MediaTypes.Xml;

namespace Ramone
{
    public interface IMediaTypeReader
    {
        object ReadFrom(ReaderContext context);
    }

    public interface IMediaTypeWriter
    {
        void WriteTo(WriterContext context);
    }

    public class ReaderContext
    {
        public Stream HttpStream { get; set; }
        public Type DataType { get; set; }
        public MediaType MediaType { get; set; }
        public ISession Session { get; set; }
    }

    public class WriterContext
    {
        public Stream HttpStream { get; set; }
        public object Data { get; set; }
        /// <summary>The content type sent; a writer may change it, as multipart adds its boundary.</summary>
        public MediaType MediaType { get; set; }
        public ISession Session { get; set; }
    }

    public interface ICodecManager
    {
        void AddCodec(Type dataType, MediaType mediaType, object codec);
        IMediaTypeReader GetReader(Type dataType, MediaType mediaType);
        /// <summary>The writer for the data type; mediaType, when null, is set to the one it was registered for.</summary>
        IMediaTypeWriter GetWriter(Type dataType, ref MediaType mediaType);
    }

    public class CodecManager : ICodecManager
    {
        private class Registration
        {
            public Type DataType;
            public MediaType MediaType;
            public object Codec;
        }

        private readonly List<Registration> registrations = new List<Registration>();

        public void AddCodec(Type dataType, MediaType mediaType, object codec)
        {
            lock (registrations)
                registrations.Add(new Registration { DataType = dataType, MediaType = mediaType, Codec = codec });
        }

        private Registration Find<TCodec>(Type dataType, MediaType mediaType)
        {
            lock (registrations)
            {
                var candidates = registrations.Where(r => r.Codec is TCodec && (mediaType == null || r.MediaType.Matches(mediaType))).ToList();
                return candidates.FirstOrDefault(r => r.DataType == dataType)
                    ?? candidates.FirstOrDefault(r => r.DataType.IsAssignableFrom(dataType));
            }
        }

        /// <summary>
        /// A registered reader first; else strings as text, and JSON or XML by the media type.
        /// </summary>
        public IMediaTypeReader GetReader(Type dataType, MediaType mediaType)
        {
            var reader = (IMediaTypeReader)Find<IMediaTypeReader>(dataType, mediaType)?.Codec;
            if (reader != null)
                return reader;
            if (dataType == typeof(string) || dataType == typeof(object))
                return new StringCodec();
            if (mediaType != null && mediaType.FullType.Contains("json"))
                return new JsonSerializerCodec();
            if (mediaType != null && mediaType.FullType.Contains("xml"))
                return new XmlSerializerCodec();
            throw new ArgumentException($"No codec reads {dataType} from '{mediaType}'.");
        }

        public IMediaTypeWriter GetWriter(Type dataType, ref MediaType mediaType)
        {
            var registration = Find<IMediaTypeWriter>(dataType, mediaType);
            if (registration != null)
            {
                mediaType = mediaType ?? registration.MediaType;
                return (IMediaTypeWriter)registration.Codec;
            }
            if (typeof(NameValueCollection).IsAssignableFrom(dataType) && (mediaType == null || mediaType.Matches(MediaType.ApplicationFormUrlEncoded)))
            {
                mediaType = MediaType.ApplicationFormUrlEncoded;
                return new FormUrlEncodedSerializerCodec();
            }
            if (dataType == typeof(string) || dataType == typeof(byte[]) || typeof(Stream).IsAssignableFrom(dataType))
            {
                mediaType = mediaType ?? MediaType.TextPlain;
                return new StringCodec();
            }
            if (mediaType != null && mediaType.FullType.Contains("xml"))
                return new XmlSerializerCodec();
            mediaType = mediaType ?? MediaType.ApplicationJson;
            if (mediaType.FullType.Contains("json"))
                return new JsonSerializerCodec();
            throw new ArgumentException($"No codec writes {dataType} as '{mediaType}'.");
        }
    }

    public static class CodecManagerExtensions
    {
        public static void AddCodec<TData, TCodec>(this ICodecManager cm, MediaType mediaType) where TCodec : new()
            => cm.AddCodec(typeof(TData), mediaType, new TCodec());

        public static void AddXml<T>(this ICodecManager cm, MediaType mediaType = null)
            => cm.AddCodec(typeof(T), mediaType ?? MediaType.ApplicationXml, new XmlSerializerCodec());

        public static void AddJson<T>(this ICodecManager cm, MediaType mediaType = null)
            => cm.AddCodec(typeof(T), mediaType ?? MediaType.ApplicationJson, new JsonSerializerCodec());

        public static void AddFormUrlEncoded<T>(this ICodecManager cm)
            => cm.AddCodec(typeof(T), MediaType.ApplicationFormUrlEncoded, new FormUrlEncodedSerializerCodec());

        public static void AddMultipartFormData<T>(this ICodecManager cm)
            => cm.AddCodec(typeof(T), MediaType.MultipartFormData, new MultipartFormDataSerializerCodec());
    }

    /// <summary>Text as UTF-8; writes strings, byte arrays and streams as they are.</summary>
    public class StringCodec : IMediaTypeReader, IMediaTypeWriter
    {
        public object ReadFrom(ReaderContext context)
        {
            using (var reader = new StreamReader(context.HttpStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public void WriteTo(WriterContext context)
        {
            switch (context.Data)
            {
                case byte[] bytes:
                    context.HttpStream.Write(bytes, 0, bytes.Length);
                    break;
                case Stream stream:
                    stream.CopyTo(context.HttpStream);
                    break;
                default:
                    var text = Encoding.UTF8.GetBytes(context.Data.ToString());
                    context.HttpStream.Write(text, 0, text.Length);
                    break;
            }
        }
    }
}

namespace Ramone.IO
{
    /// <summary>A file sent as one part of a multipart/form-data body.</summary>
    public interface IFile
    {
        string Filename { get; }
        string ContentType { get; }
        Stream OpenStream();
    }
}

namespace Ramone.MediaTypes.Xml
{
    public static class XmlConfiguration
    {
        /// <summary>Settings of every XmlReader that the XML codecs create.</summary>
        public static XmlReaderSettings XmlReaderSettings { get; set; } = new XmlReaderSettings();
    }

    /// <summary>Reads and writes with XmlSerializer; one serializer is kept per type.</summary>
    public class XmlSerializerCodec : IMediaTypeReader, IMediaTypeWriter
    {
        private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

        protected XmlSerializer GetSerializer(Type type)
        {
            lock (serializers)
            {
                if (!serializers.TryGetValue(type, out var serializer))
                    serializers[type] = serializer = new XmlSerializer(type);
                return serializer;
            }
        }

        public object ReadFrom(ReaderContext context)
        {
            using (var reader = XmlReader.Create(context.HttpStream, XmlConfiguration.XmlReaderSettings))
                return ReadFrom(reader, context);
        }

        protected virtual object ReadFrom(XmlReader reader, ReaderContext context)
        {
            return GetSerializer(context.DataType).Deserialize(reader);
        }

        public void WriteTo(WriterContext context)
        {
            using (var writer = XmlWriter.Create(context.HttpStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false }))
                GetSerializer(context.Data.GetType()).Serialize(writer, context.Data);
        }
    }
}

namespace Ramone.MediaTypes.Json
{
    public class JsonSerializerCodec : IMediaTypeReader, IMediaTypeWriter
    {
        public object ReadFrom(ReaderContext context)
        {
            using (var reader = new StreamReader(context.HttpStream, Encoding.UTF8))
                return JsonSerializer.CreateDefault().Deserialize(reader, context.DataType);
        }

        public void WriteTo(WriterContext context)
        {
            var writer = new StreamWriter(context.HttpStream, new UTF8Encoding(false));
            JsonSerializer.CreateDefault().Serialize(writer, context.Data);
            writer.Flush();
        }
    }
}

namespace Ramone.MediaTypes.FormUrlEncoded
{
    /// <summary>
    /// Writes the public properties (or a NameValueCollection) as name=value pairs; null values are
    /// left out, and the items of a list are named with RamoneConfiguration.SerializerSettings.ArrayFormat.
    /// </summary>
    public class FormUrlEncodedSerializerCodec : IMediaTypeWriter
    {
        public void WriteTo(WriterContext context)
        {
            var text = string.Join("&", Fields(context.Data).Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            var bytes = Encoding.UTF8.GetBytes(text);
            context.HttpStream.Write(bytes, 0, bytes.Length);
        }

        internal static IEnumerable<KeyValuePair<string, object>> Values(object data)
        {
            if (data is NameValueCollection nv)
                return nv.AllKeys.SelectMany(k => nv.GetValues(k) ?? new string[0], (k, v) => new KeyValuePair<string, object>(k, v));
            return data.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(data)));
        }

        internal static IEnumerable<KeyValuePair<string, string>> Fields(object data)
        {
            foreach (var value in Values(data))
            {
                if (value.Value == null)
                    continue;
                if (value.Value is IEnumerable list && !(value.Value is string))
                {
                    int i = 0;
                    foreach (var item in list)
                        yield return new KeyValuePair<string, string>(string.Format(RamoneConfiguration.SerializerSettings.ArrayFormat, value.Key, i++), Format(item));
                }
                else
                    yield return new KeyValuePair<string, string>(value.Key, Format(value.Value));
            }
        }

        internal static string Format(object value)
        {
            switch (value)
            {
                case null: return "";
                case DateTime d: return d.ToString("o", CultureInfo.InvariantCulture);
                case bool b: return b ? "true" : "false";
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}

namespace Ramone.MediaTypes.MultipartFormData
{
    /// <summary>Writes the public properties as form-data parts; IFile values go as file parts.</summary>
    public class MultipartFormDataSerializerCodec : IMediaTypeWriter
    {
        public void WriteTo(WriterContext context)
        {
            var boundary = "----" + Guid.NewGuid().ToString("N");
            context.MediaType = new MediaType(MediaType.MultipartFormData.FullType + "; boundary=" + boundary);
            var writer = new StreamWriter(context.HttpStream, new UTF8Encoding(false)) { NewLine = "\r\n" };
            foreach (var value in FormUrlEncodedSerializerCodec.Values(context.Data).Where(v => v.Value != null))
            {
                writer.WriteLine("--" + boundary);
                if (value.Value is IFile file)
                {
                    writer.WriteLine($"Content-Disposition: form-data; name=\"{value.Key}\"; filename=\"{file.Filename}\"");
                    writer.WriteLine("Content-Type: " + (file.ContentType ?? "application/octet-stream"));
                    writer.WriteLine();
                    writer.Flush();
                    using (var stream = file.OpenStream())
                        stream.CopyTo(context.HttpStream);
                    writer.WriteLine();
                }
                else
                {
                    writer.WriteLine($"Content-Disposition: form-data; name=\"{value.Key}\"");
                    writer.WriteLine();
                    writer.WriteLine(FormUrlEncodedSerializerCodec.Format(value.Value));
                }
            }
            writer.WriteLine("--" + boundary + "--");
            writer.Flush();
        }
    }
}
