/*
 * Maps TaskGuideSearchTemplatesXml rows onto an XmlDB subclass with an auto-incrementing Id key
 * plus Md5 and Content strings.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideSearchTemplatesXml")]
    public class SearchTemplatesXml : XmlDB
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public override long Id { get; set; }
        public override string Md5 { get; set; }
        public override string Content { get; set; }
        public SearchTemplatesXml()
        {
        }
        /// <summary>
        /// Both arguments are handed to XmlDB's constructor, which decides how they are stored.
        /// </summary>
        public SearchTemplatesXml(string md5, string content) : base(md5, content) { }
    }
}
