/*
 * Maps a row of the ExtensionData relation whose XML payload is kept as a string. GetXmlDocument
 * parses that string lazily into a cached XmlDocument, and the cache is dropped whenever Data is
 * reassigned.
 */
using PrivaVia.Database.Generic;
using System;
using System.Xml;

namespace PrivaVia.Product.F2.Common
{
    [Relation("ExtensionData")]
    [Serializable]
    public class ExtensionData
    {
        [Mapping(Field.PrimaryKey)]
        public long Id { get; set; }
        public int NodeType { get; set; }
        public long NodeId { get; set; }
        public string ProcessName { get; set; }

        string _data;
        public string Data
        {
            get { return _data; }
            set
            {
                _data = value;
                // Clears the cached document so that the next GetXmlDocument call parses the new
                // text.
                _xmlDocument = null;
            }
        }
        public string SearchableText { get; set; }
        public DateTime LastUpdated { get; set; }

        XmlDocument _xmlDocument;
        public XmlDocument GetXmlDocument(Action<string, Exception> errorHandler)
        {
            // Returns null while Data is null. On an XmlException the handler is called, but the
            // new, empty XmlDocument stays cached and is returned, so later calls neither parse
            // again nor report the error again.
            if (_xmlDocument == null && this.Data != null)
            {
                _xmlDocument = new XmlDocument();
                try
                {
                    _xmlDocument.LoadXml(this.Data);
                }
                catch (XmlException ex)
                {
                    errorHandler($"Got XML parse error while reading XML data for extension data. Error message = '{ex.Message}'.", ex);
                }
            }
            return _xmlDocument;
        }
    }
}
