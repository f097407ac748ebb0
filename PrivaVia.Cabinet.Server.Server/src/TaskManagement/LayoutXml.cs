/*
 * Persists rows of the TaskGuideLayoutXml relation as an XmlDB record with an auto-incrementing
 * Id, an Md5 and a Content string.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideLayoutXml")]
    public class LayoutXml : XmlDB
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public override long Id { get; set; }
        public override string Md5 { get; set; }
        public override string Content { get; set; }
        public LayoutXml()
        {
        }
        /// <summary>
        /// Setting md5 and content is left to the XmlDB constructor.
        /// </summary>
        public LayoutXml(string md5, string content) : base(md5, content) { }
    }
}
