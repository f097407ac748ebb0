/*
 * Holds proxy status results for a batch of messages: each item carries a message id, a proxy
 * response code and error, a modification time and the status of each recipient. Serialize writes
 * the whole object to an XML string in memory, using the same stream-and-rewind steps as
 * Dispatch.Serialize. The class has no XmlRoot attribute, so the root element takes the class name
 * and no namespace. The snake_case property names become element names unchanged.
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
    public class ProxyDispatchInfo : DispatchType
    {
        public List<ProxyDispatchItem> DispatchItems { get; set; }

        public string Serialize()
        {
            StreamReader reader = null;
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream();
                XmlTextWriter textWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                // The type is fixed here, so the serializer rejects an instance of a derived
                // class.
                XmlSerializer serializer = new XmlSerializer(typeof(ProxyDispatchInfo));
                serializer.Serialize(textWriter, this);
                // Rewinds the stream before reading, because serialization leaves the position at
                // its end.
                memoryStream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(memoryStream);
                return reader.ReadToEnd();
            }
            finally
            {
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

    public class ProxyDispatchItem
    {
        public string message_id { get; set; }
        public string proxy_response_code { get; set; }
        public string proxy_error { get; set; }
        /// <summary>
        /// Not nullable, so a time is written for every item; an unset one holds DateTime.MinValue.
        /// </summary>
        public DateTime modified_at { get; set; }
        public List<ProxyRecipient> recipients { get; set; }
    }

    public class ProxyRecipient
    {
        public string nr { get; set; }
        public string recipient_type { get; set; }
        public string nationality { get; set; }
        public string status { get; set; }
        public string reject_reason { get; set; }
    }
}
