/*
 * Describes a mail receiver whose Name, CPR, CVRP and Email attributes each name a field, and
 * reports which fields the mail depends on. A value that matches a member name of the data
 * source's records becomes a reference to the data source's list. Any other non-null value becomes
 * a global data field.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class MailCaseInfoReceiverDefinition
    {
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(MailCaseInfoReceiverDefinition));
        [XmlAttribute("Email")]
        public string Email { get; set; }

        [XmlAttribute("CPR")]
        public string CPR { get; set; }

        [XmlAttribute("CVRP")]
        public string CVRP { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Required")]
        public bool Required { get; set; }

        [XmlIgnore]
        public bool RequiredSpecified { get; set; }

        public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition dataSource, HashSet<FieldReference> fields)
        {
            // With no data source the member set is empty, so every non-null value becomes a
            // global data field.
            var recordMemberNames = dataSource != null ? dataSource.GetRecordMemberNames(env) : new HashSet<string>();
            var listName = dataSource?.GetDataSourceListName(env);
            foreach (var field in new[] {Name, CPR, CVRP, Email})
            {
                if (field == null)
                {
                    continue;
                }
                if (recordMemberNames.Contains(field))
                {
                    // For example, if CPR names a record member and the list is called Persons, a
                    // ListField reference to Persons is added instead of one for CPR. If there is
                    // no list name, nothing is added for that value.
                    if (!string.IsNullOrEmpty(listName))
                        fields.Add(new FieldReference(listName, FieldReference.ReferenceType.ListField));
                }
                else
                    fields.Add(new FieldReference(field, FieldReference.ReferenceType.GlobalDataField));
            }
        }
    }
}
