/*
 * Describes a table of column fields with an optional default sort. Parsing and display references
 * pass to each column. Checking first checks every column, then reports repeated case-qualified
 * names, then reports sort entries that match no column.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Collections.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    public class TableDefinition : LayoutElement
    {
        [XmlArray("DefaultSort")]
        [XmlArrayItem("Field")]
        public List<Sort>? DefaultSort { get; set; }

        public override void Check(CheckLayoutArgs args)
        {
            foreach (var df in DataFields)
                df.Check(args);
            
            // One error is added for each name that NonDistinctElements reports; the first column
            // with that name supplies the Name and Case shown in the message.
            foreach (var name in DataFields.Select(f => f.CaseQualifiedName).NonDistinctElements()) {
                var field = DataFields.First(f => f.CaseQualifiedName == name);
                if (field.CaseContext == null)
                    args.Errors.Add("A table in a listField contains more than one ColumnField with the Name '" + field.Name + "'.");
                else
                    args.Errors.Add($"A table in a listField contains more than one ColumnField with the Name '{field.Name}' and Case '{field.CaseContext}'.");
            }

            if (DefaultSort != null)
            {
                foreach (var sort in DefaultSort)
                {
                    // Sort entries are matched against the plain Name, so a column named Amount
                    // satisfies a sort on Amount whatever its Case context.
                    if (!DataFields.Any(df => df.Name == sort.Field))
                        args.Errors.Add("Sort with Field '" + sort.Field + "' needs to refer to a field in the table");
                }
            }
        }
        
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            return DataFields.SelectMany(d => d.GetDisplayVarReferences(args));
        }
        
        /// <summary>
        /// Defaults to an empty list, so a table with no ColumnField elements can be checked and
        /// parsed without a null list.
        /// </summary>
        [XmlElement("ColumnField")]
        public List<ColumnFieldDefinition> DataFields { get; set; } = [];

        public override void ParseLayouts(ParseLayoutArgs args)
        {
            foreach (var f in DataFields)
                f.ParseLayouts(args);
        }

        public class Sort
        {
            [XmlText] public string Field { get; set; } = null!;

            [XmlAttribute("Desc")] public bool Desc { get; set; }
        }
    }

}
