/*
 * Holds one stored search of a user, mapped to the SearchEntry relation, with the search arguments
 * kept as XML text in SearchString. searchScopeName parses that XML on every read, using a
 * serializer that all instances share, and returns the list title it holds.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using System;
using System.IO;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common
{
    [Relation("SearchEntry")]
    public class SearchEntry
    {
        private long _id;
        private long _userId;
        private DateTime _date;
        private string _searchString;
        private long _hashCode;
        private string _searchScopeId;

        public SearchEntry()
        { }

        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public long UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public string SearchString
        {
            get { return _searchString; }
            set { _searchString = value; }
        }

        public long HashCode
        {
            get { return _hashCode; }
            set { _hashCode = value; }
        }

        public string SearchScopeId
        {
            get { return _searchScopeId; }
            set { _searchScopeId = value; }
        }

        /// <summary>
        /// Has no setter and no backing field, so each read deserializes SearchString anew and
        /// nothing is cached between reads.
        /// </summary>
        [Mapping(Field.ObjectRelation)]
        public string searchScopeName
        {
            get
            {
                F2DossierSearchArguments sa = DeserializeSearchArguments(_searchString);
                return sa.ListTitle;
            }
        }

        /// <summary>
        /// Built once for the type and shared by all instances; the extra types from
        /// NamedDate.GetSubclasses() let the serializer read and write those subclasses inside the
        /// arguments.
        /// </summary>
        static XmlSerializer _searchSerializer = new XmlSerializer(typeof(F2DossierSearchArguments), NamedDate.GetSubclasses());

        [Mapping(Field.ObjectRelation)]
        public XmlSerializer SearchSerializer
        {
            get { return _searchSerializer; }
        }

        public F2DossierSearchArguments DeserializeSearchArguments(string searchString)
        {
            // A null searchString makes the StringReader constructor throw ArgumentNullException
            // before any parsing starts.
            TextReader tr = new StringReader(searchString);
            // The as cast yields null instead of throwing when the deserialized object is not an
            // F2DossierSearchArguments.
            F2DossierSearchArguments args = SearchSerializer.Deserialize(tr) as F2DossierSearchArguments;
            return args;
        }
    }
}
