/*
 * Describes one document shown in a self-service task. It is identified by exactly one of three
 * attributes: DataField (a document field, or 'List.Field' for a field in a list), ItemKey (a
 * matter task) or TemplateExternalId. Check reports when none or several are set, then validates
 * DataField against the field definitions or ItemKey against the guide's tasks; TemplateExternalId
 * is only counted. ShowPDF is held as a nullable bool and read from and written to XML as text
 * through ShowPDFTxt. Two entries are equal when their Titles match and one non-null identifier
 * matches.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class TaskDocumentDefinition
    {
        [XmlAttribute("DataField")]
        public string DataField { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("TemplateExternalId")]
        public string TemplateExternalId { get; set; }

        [XmlAttribute("ItemKey")]
        public string ItemKey { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Null means the ShowPDF attribute was absent or empty.
        /// </summary>
        [XmlIgnore]
        public bool? ShowPDF { get; set; }

        /// <summary>
        /// Returns the part before the first dot, for example 'Cases.Doc' gives 'Cases'. A name
        /// without a dot, or a value caught by IsNullOrEmpty, comes back unchanged.
        /// </summary>
        [XmlIgnore]
        public string DataFieldProperty
        {
            get
            {
                if (DataField.IsNullOrEmpty())
                    return DataField;

                return DataField.Contains('.') ? DataField.Split('.').First() : DataField;
            }
        }

        /// <summary>
        /// XmlSerializer cannot map a nullable bool to an attribute, so ShowPDF is exchanged
        /// through this string. Reading gives "True" or "False", or null, and a null string leaves
        /// the attribute out.
        /// </summary>
        [XmlAttribute("ShowPDF")]
        public string ShowPDFTxt
        {
            get
            {
                return ShowPDF.HasValue ? ShowPDF.ToString() : null;
            }
            // Empty or missing text gives null. Otherwise bool.Parse accepts "true" or "false" in
            // any case, ignoring surrounding whitespace, and throws FormatException for anything
            // else, such as "1".
            set
            {
                bool? value2;
                if (String.IsNullOrEmpty(value))
                {
                    bool? _tmp = null;
                    value2 = _tmp;
                }
                else
                {
                    value2 = bool.Parse(value);
                }
                ShowPDF = value2;
            }
        }

        public void Check(CheckArgs args, string taskTitle, bool parentHasDataSource)
        {
            // Collects the names of the identifying attributes that are set, so one list serves
            // both the none-set and the too-many errors.
            var attributesThatNeedToBeSet = new List<string>();

            if (!string.IsNullOrEmpty(DataField))
                attributesThatNeedToBeSet.Add("'DataField'");
            if (!string.IsNullOrEmpty(TemplateExternalId))
                attributesThatNeedToBeSet.Add("'TemplateExternalId'");
            if (!string.IsNullOrEmpty(ItemKey))
                attributesThatNeedToBeSet.Add("'ItemKey'");

            if (!attributesThatNeedToBeSet.Any())
                args.Errors.Add(new CheckError($"Error in document element with title '{Title}' in SelfService task '{taskTitle}'. One of the following attributes are required: 'DataField', 'TemplateExternalId' or 'ItemKey'."));

            // For example, DataField and ItemKey both set yields "The following attributes were
            // used: 'DataField', 'ItemKey'". The checks below still run on the first one set.
            if (attributesThatNeedToBeSet.Count > 1)
                args.Errors.Add(new CheckError($"Error in document element with title '{Title}' in SelfService task '{taskTitle}'. Exactly one way of identifying documents can be used. The following attributes were used: " + string.Join(", ", attributesThatNeedToBeSet)));


            // Only one branch runs: DataField takes precedence over ItemKey, and
            // TemplateExternalId gets no check beyond the count above.
            if (!string.IsNullOrEmpty(DataField))
            {
                // A name without a dot must be a field known to args whose expression type is
                // Document.
                if (!DataField.Contains('.'))
                {
                    if (!FieldRefDefinition.IsDefinedAsField(DataField, args, out var type, out var problem))
                        args.Errors.Add(new CheckError($"DataField with value '{DataField}' in document element refers to a field that does not exist, in SelfService task '{taskTitle}'."));
                    else if (type.BaseType != PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.Document)
                        args.Errors.Add(new CheckError($"DataField with value '{DataField}' in document element refers to a field that is not a document field, in SelfService task '{taskTitle}'."));
                }
                else
                {
                    // A dotted name must split into exactly a list field name and a member name,
                    // as in 'Cases.Doc'; 'a.b.c' gives three parts and is rejected.
                    var splittedDataField = DataField.Split('.');
                    if (splittedDataField.Count() != 2)
                        args.Errors.Add(new CheckError($"DataField with value '{DataField}' in document element does not have a valid value, in SelfService task '{taskTitle}'."));
                    else
                    {
                        // Both lookups use the list field name. The member's Type string is then
                        // compared with "document" ignoring case, rather than through an
                        // expression type.
                        var listTypeDefinition = args.FieldDefinitions.GetListTypeFromListFieldName(splittedDataField[0], false);
                        var recordTypeDefinition = args.FieldDefinitions.GetRecordTypeFromListName(splittedDataField[0], false);

                        if (listTypeDefinition == null)
                            args.Errors.Add(new CheckError($"DataField with value '{DataField}' in document element refers to a list that does not exist, in SelfService task '{taskTitle}'."));
                        else if (!recordTypeDefinition.Members.Any(f => f.Name == splittedDataField[1]))
                            args.Errors.Add(new CheckError($"DataField with value '{DataField}' in document element refers to a field that does not exist, in SelfService task '{taskTitle}'."));
                        else if (!recordTypeDefinition.Members.First(f => f.Name == splittedDataField[1]).Type.Equals("document", StringComparison.InvariantCultureIgnoreCase))
                            args.Errors.Add(new CheckError($"DataField with value '{DataField}' in document element refers to a field that is not a document field, in SelfService task '{taskTitle}'."));
                    }
                }
            }
            else if (!string.IsNullOrEmpty(ItemKey))
            {
                // Uses the first task whose ItemKey is equal.
                var task = args.Tasks.Where(t => t.ItemKey == ItemKey).FirstOrDefault();
                // The referenced task must be exactly a MatterTaskDefinition, and a subclass fails
                // this exact type test. A matter task with a non-null List is allowed only when
                // parentHasDataSource is true.
                if (task == null)
                    args.Errors.Add(new CheckError($"Item key with value '{ItemKey}' in document element refers to a task which does not exist, in SelfService task '{taskTitle}'."));
                else if (task.GetType() != typeof(MatterTaskDefinition))
                    args.Errors.Add(new CheckError($"Item key with value '{ItemKey}' in document element refers to a task which is not a matter task, in SelfService task '{taskTitle}'."));
                else if (!parentHasDataSource && ((MatterTaskDefinition)task).List != null)
                    args.Errors.Add(new CheckError($"Item key with value '{ItemKey}' in document element refers to a task which is a list matter task, in SelfService task '{taskTitle}'. This is only allowed if the SelfService task is also a list task."));
            }
        }

        /// <summary>
        /// Equal when Title matches and at least one identifier is non-null on other and equal on
        /// this instance, using ordinal string comparison. For example, two entries with DataField
        /// 'Doc' and Title 'A' are equal even if their ItemKeys differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as TaskDocumentDefinition;
            return other != null && (((other.DataField != null && other.DataField == DataField) || (other.ItemKey != null && other.ItemKey == ItemKey) || (other.TemplateExternalId != null && other.TemplateExternalId == TemplateExternalId)) && other.Title == Title);
        }

        public override int GetHashCode()
        {
            return HashCodeHelper.CalculateHash(DataField, Title, TemplateExternalId, ItemKey);
        }
    }
}
