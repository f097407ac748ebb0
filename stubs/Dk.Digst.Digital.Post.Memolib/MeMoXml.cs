// A small replacement for the Digital Post MeMo library (Dk.Digst), written from the project's calls:
// the writer and parser of MeMo XML, over XmlSerializer.
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Dk.Digst.Digital.Post.Memolib.Model;
using Dk.Digst.Digital.Post.Memolib.Parser;
using Dk.Digst.Digital.Post.Memolib.Writer;

namespace Dk.Digst.Digital.Post.Memolib.Writer
{
    public interface IMeMoStreamWriter : IDisposable
    {
        void Write(Message message);
    }
}

namespace Dk.Digst.Digital.Post.Memolib.Parser
{
    public interface IMeMoParser : IDisposable
    {
        Message Parse();
    }
}

namespace Dk.Digst.Digital.Post.Memolib.Factory
{
    public static class MeMoWriterFactory
    {
        /// <summary>The writer leaves the stream open: its owner reads or returns it.</summary>
        public static IMeMoStreamWriter CreateWriter(Stream stream) => new MeMoStreamWriter(stream);
    }

    public static class MeMoParserFactory
    {
        public static IMeMoParser CreateParser(Stream stream, bool leaveOpen) => new MeMoParser(stream, leaveOpen);
    }

    internal static class MeMoSerializer
    {
        internal static readonly XmlSerializer Instance = new XmlSerializer(typeof(Message));
    }

    internal class MeMoStreamWriter : IMeMoStreamWriter
    {
        private readonly Stream stream;

        public MeMoStreamWriter(Stream stream) => this.stream = stream;

        /// <summary>
        /// Writes the message as UTF-8 XML without a byte order mark. A subclass of Message is
        /// written as its Message parts, since MeMo knows no other root.
        /// </summary>
        public void Write(Message message)
        {
            var memo = message.GetType() == typeof(Message) ? message : new Message
            {
                memoVersion = message.memoVersion,
                memoSchVersion = message.memoSchVersion,
                MessageHeader = message.MessageHeader,
                MessageBody = message.MessageBody
            };
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (var writer = XmlWriter.Create(stream, settings))
            {
                MeMoSerializer.Instance.Serialize(writer, memo);
            }
            stream.Flush();
        }

        public void Dispose() { }
    }

    internal class MeMoParser : IMeMoParser
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;

        public MeMoParser(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        /// <summary>Throws InvalidOperationException when the stream holds no MeMo message.</summary>
        public Message Parse()
        {
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
            {
                return (Message)MeMoSerializer.Instance.Deserialize(reader);
            }
        }

        public void Dispose()
        {
            if (!leaveOpen) stream.Dispose();
        }
    }
}
