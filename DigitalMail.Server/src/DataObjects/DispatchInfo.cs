/*
 * Defines the XML data objects for an English-API dispatch: recipient, main content, metadata and
 * attachments. Dispatch.Serialize turns the instance into an XML string in memory. It serializes
 * with the instance's runtime type, so a DispatchInfo also writes its delivery condition and time.
 * Both classes use the root element Dispatch in namespace urn:eboks:en:3.0.0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DigitalMail.Server.Interface;

namespace DigitalMail.Server.DataObjects
{
    /// <summary>
    /// Adds delivery state to a dispatch and keeps the same root element name and namespace as
    /// Dispatch.
    /// </summary>
    [XmlRoot("Dispatch", Namespace = "urn:eboks:en:3.0.0", IsNullable = false)]
    public class DispatchInfo : Dispatch
    {
        public DeliveryCondition DeliveryCondition { get; set; }

        public DateTime? DeliveryDateTime { get; set; }
    }

    public class DispatchRecipient
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Nationality { get; set; }
    }

    [XmlRoot("Dispatch", Namespace = "urn:eboks:en:3.0.0", IsNullable = false)]
    public class Dispatch : DispatchType
    {
        public DispatchRecipient DispatchRecipient { get; set; }
        public string ContentTypeId { get; set; }
        public string Title { get; set; }
        
        /// <summary>
        /// Qualified so that it resolves to the Content class declared below, which holds the main
        /// document bytes and its file extension.
        /// </summary>
        public DataObjects.Content Content { get; set; }
        
        public Metadata Metadata { get; set; }
        public List<Attachment> AttachmentList { get; set; }

        public string Serialize()
        {
            StreamReader reader = null;
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream();
                XmlTextWriter textWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                // GetType() is used rather than typeof(Dispatch) because the serializer rejects a
                // derived instance such as DispatchInfo that its declared type does not list.
                XmlSerializer serializer = new XmlSerializer(GetType());
                serializer.Serialize(textWriter, this);
                // The serializer leaves the stream positioned at its end, so it is rewound before
                // the reader reads the XML back as a string.
                memoryStream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(memoryStream);
                return reader.ReadToEnd();
            }
            finally
            {
                // Both are disposed in finally, so the stream is released even if serialization
                // throws.
                if (reader != null)
                {
                    reader.Dispose();
                }

                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                }
            }
        }
    }

    public class Attachment
    {
        public string Name { get; set; }
        public Content Content { get; set; }
    }

    public class Content
    {
        public byte[] Data { get; set; }
        public string FileExtension { get; set; }
    }

    public class Metadata
    {
        public string DocumentID { get; set; }
        public string ActorID { get; set; }
        public string CaseID { get; set; }
        public string CategoryID { get; set; }
    }

    /// <summary>
    /// XmlSerializer writes enum values by member name, so these lowercase names appear as-is in
    /// the XML.
    /// </summary>
    public enum DeliveryCondition
    {
        waiting,
        sent,
        scheduled
    }
}
