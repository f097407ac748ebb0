/*
 * Maps the TaskGuideExtraPartyFieldsXml relation to an XmlDB subclass whose only columns are an
 * auto-incrementing Id key, an Md5 string and a Content string.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideExtraPartyFieldsXml")]
    public class ExtraPartyFieldsXml : XmlDB
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public override long Id { get; set; }
        public override string Md5 { get; set; }
        public override string Content { get; set; }
        public ExtraPartyFieldsXml()
        {
        }
        /// <summary>
        /// Hands both values to the XmlDB constructor rather than assigning the overridden
        /// properties here.
        /// </summary>
        public ExtraPartyFieldsXml(string md5, string content) : base(md5, content) { }
    }
}
