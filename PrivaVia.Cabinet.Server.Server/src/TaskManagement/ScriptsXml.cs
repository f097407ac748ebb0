/*
 * Record type for the TaskGuideScriptsXml relation, overriding XmlDB's Id, Md5 and Content, with
 * Id as the auto-incrementing primary key.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideScriptsXml")]
    public class ScriptsXml : XmlDB
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public override long Id { get; set; }
        public override string Md5 { get; set; }
        public override string Content { get; set; }
        public ScriptsXml()
        {
        }
        /// <summary>
        /// Passes md5 and content unchanged to the XmlDB constructor.
        /// </summary>
        public ScriptsXml(string md5, string content) : base(md5, content) { }
    }
}
