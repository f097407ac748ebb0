/*
 * Gives stored XML documents a common shape of id, MD5 and content, plus a generic handler that
 * stores each distinct content once. FindOrCreateXml looks up rows by MD5, compares their content
 * exactly and reuses the first matching id. Only when no row matches does it insert a new row and
 * return that row's id.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;
using CuttingEdge.Conditions;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public abstract class XmlDB
    {
        public abstract long Id { get; set; }
        public abstract string Md5 { get; set; }
        public abstract string Content { get; set; }

        public XmlDB() { }

        /// <summary>
        /// Setting the abstract properties here runs the derived class's implementations before the
        /// derived constructor body has run.
        /// </summary>
        public XmlDB(string md5, string content)
        {
            Condition.Requires(md5, nameof(md5)).IsNotNullOrEmpty();
            Condition.Requires(content, nameof(content)).IsNotNullOrEmpty();

            Md5 = md5;
            Content = content;
        }
    }
    public class XmlDBHandler<T> where T : XmlDB, new()
    {
        protected GenericHandler<T> Handler { get; set; }

        public XmlDBHandler()
        {
            Handler = new GenericHandler<T>();
        }

        public T Get(long XmlId)
        {
            return Handler.Get(XmlId);
        }

        public List<T> GetFromMd5(string md5)
        {
            return Handler.Read("Md5 = @md5", new { md5 });
        }

        public long Create(T xml)
        {
            Condition.Requires(xml).IsNotNull();

            return (long)Handler.Create(xml);
        }

        public long? FindOrCreateXml(XmlDBDetails xml)
        {
            // A null input returns null without touching the database.
            if (xml == null)
                return null;

            // Rows are found by MD5 and then matched on full content, so two different contents
            // with the same MD5 get separate rows.
            var xamls = GetFromMd5(xml.Md5);

            long? xamlId = null;

            // Check for existing in case xaml extracted by Md5
            if (xamls != null)
            {
                foreach(T xamlDB in xamls)
                {
                    if (xamlDB.Content == xml.Content)
                    {
                        xamlId = xamlDB.Id;
                        break;
                    }
                }
            }

            if (xamlId == null)
            {
                // The new object carries only MD5 and content, and its id comes from the insert.
                var x = new T() // create new xaml database object if it didn't exist in database
                {
                    Md5 = xml.Md5,
                    Content = xml.Content
                };

                xamlId = Create(x);
            }

            return xamlId.Value;
        }
    }
}
