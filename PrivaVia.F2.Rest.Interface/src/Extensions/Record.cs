/*
 * A stored record: a FieldSet extended with an id, a name, a last-updated time, and list entries
 * written as List elements inside a Lists wrapper.
 */
using Ramone.MediaTypes.Atom;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot("Record", Namespace = "http://privavia.com/casefile/schema/")]
    public class Record : FieldSet
    {
        public Record() 
        {
            Lists = new List<ListItem>();
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public DateTime LastUpdated { get; set; }

        [XmlArray("Lists")]
        [XmlArrayItem("List")]
        public List<ListItem> Lists { get; set; }

        /// <summary>
        /// Recreates Lists if something has set it to null, then appends the item. Null and
        /// duplicate items are not rejected.
        /// </summary>
        public void AddListItem(ListItem item)
        {
            if (Lists == null)
                Lists = new List<ListItem>();

            Lists.Add(item);
        }
    }
}
