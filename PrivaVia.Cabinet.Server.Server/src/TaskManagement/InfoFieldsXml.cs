/*
 * Binds the TaskGuideInfoFieldsXml relation to XmlDB, overriding Id, Md5 and Content and marking
 * Id as the auto-incrementing primary key.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideInfoFieldsXml")]
    public class InfoFieldsXml : XmlDB
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public override long Id { get; set; }
        public override string Md5 { get; set; }
        public override string Content { get; set; }
        public InfoFieldsXml()
        {
        }
        /// <summary>
        /// Both strings go to the base constructor; the empty constructor above leaves them unset.
        /// </summary>
        public InfoFieldsXml(string md5, string content) : base(md5, content) { }
    }
}
