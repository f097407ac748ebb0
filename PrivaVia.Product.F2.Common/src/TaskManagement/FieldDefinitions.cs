/*
 * Turns a parsed InfoFieldsDefinition into plain transfer-object arrays in a single constructor
 * pass. It builds enumerations with their items, sets, records with their member declarations,
 * lists, and top-level field declarations. Conditions such as Writable, item visibility and record
 * add or delete access are reduced to their expression text through GetExpression, and an absent
 * condition becomes null. The resulting arrays are exposed through properties whose protected
 * setters let a derived class replace any of them after this constructor has run.
 */
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.EnumItemVisibility;
using PrivaVia.Linq;
using System.Linq;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// Flattens the parsed field definitions into transfer objects, keeping the source order of
    /// every kind.
    /// </summary>
    public class FieldDefinitions : IFieldDefinitions
    {
        /// <summary>
        /// The argument must not be null: the first call on it would throw NullReferenceException
        /// before any property is set.
        /// </summary>
        public FieldDefinitions(InfoFieldsDefinition fields)
        {
            // Each collection is copied to an array at construction, so later changes to the
            // source definitions do not show through.
            Enumerations = fields.GetEnumerationTypes().Select(e => new FieldsDataDTO.Enumeration
            {
                Name = e.Name,
                Items = e.EnumerationItems.Select(i => new FieldsDataDTO.EnumerationItem
                {
                    Title = i.Title,
                    Value = i.Value
                }).ToArray()
            }).ToArray();

            // EnumType is copied as given; nothing here checks that it names one of the
            // enumerations built above.
            Sets = fields.GetSetTypes().Select(s => new FieldsDataDTO.Set
            {
                Name = s.Name,
                EnumType = s.EnumType
            }).ToArray();

            var records = new List<FieldsDataDTO.Record>();
            foreach (var record in fields.GetRecordTypes())
            {
                // A fresh member list is started for each record, so each record's Members array
                // holds only its own declarations.
                var members = new List<FieldsDataDTO.FieldDeclaration>();
                foreach (var member in record.Members)
                {
                    // Record members are mapped exactly like top-level fields at line 80; keep the
                    // two blocks in step when the declaration shape changes.
                    members.Add(new FieldsDataDTO.FieldDeclaration
                    {
                        Name = member.Name,
                        Title = member.Title,
                        Type = member.Type,
                        Writable = member.Writable?.GetExpression(),
                        LayoutOnly = member.LayoutOnly,
                        ItemVisible = new FieldsDataDTO.ItemVisible
                        {
                            Items = (member.ItemVisible?.Items).DefaultEmpty().Select(i => new FieldsDataDTO.ItemVisible.Item
                            {
                                Values = i.Values,
                                Expr = i.GetExpression()
                            }).ToArray(),
                            DefaultItem = member.ItemVisible?.DefaultItem?.GetExpression(),
                            All = member.ItemVisible?.All?.GetExpression()
                        }
                    });
                }

                // The target type is FieldsDataDTO.Record, inferred from the list. Missing
                // record-level access conditions stay null rather than defaulting to some
                // expression.
                records.Add(new()
                {
                    Name = record.Name,
                    Members = members.ToArray(),
                    Writable = record.Writable?.GetExpression(),
                    AddRecordAccess = record.AddRecordAccess?.GetExpression(),
                    DeleteRecordAccess = record.DeleteRecordAccess?.GetExpression(),
                });
            }
            Records = records.ToArray();

            // The record type name is stored under the transfer object's Type property.
            Lists = fields.GetListTypes().Select(l => new FieldsDataDTO.List
            {
                Name = l.Name,
                Type = l.RecordType
            }).ToArray();

            var fieldDeclarations = new List<FieldsDataDTO.FieldDeclaration>();
            // Top-level fields are read from the Fields property rather than a Get method, and
            // they are mapped only after all type definitions.
            foreach (var field in fields.Fields)
            {
                // ItemVisible is always created, even when the source field has none. In that case
                // DefaultItem and All are null, and Items is built from DefaultEmpty applied to a
                // null sequence.
                fieldDeclarations.Add(new FieldsDataDTO.FieldDeclaration
                {
                    Name = field.Name,
                    Title = field.Title,
                    Type = field.Type,
                    Writable = field.Writable?.GetExpression(),
                    LayoutOnly = field.LayoutOnly,
                    ItemVisible = new FieldsDataDTO.ItemVisible
                    {
                        Items = (field.ItemVisible?.Items).DefaultEmpty().Select(i => new FieldsDataDTO.ItemVisible.Item
                        {
                            Values = i.Values,
                            Expr = i.GetExpression()
                        }).ToArray(),
                        DefaultItem = field.ItemVisible?.DefaultItem?.GetExpression(),
                        All = field.ItemVisible?.All?.GetExpression()
                    }
                });
            }
            FieldDeclarations = fieldDeclarations.ToArray();
        }

        /// <summary>
        /// Setters are protected, so outside code can only read these arrays, while a derived class
        /// can replace them once the base constructor has filled them.
        /// </summary>
        public FieldsDataDTO.Enumeration[] Enumerations { get; protected set; }
        public FieldsDataDTO.Set[] Sets { get; protected set; }
        public FieldsDataDTO.Record[] Records { get; protected set; }
        public FieldsDataDTO.List[] Lists { get; protected set; }
        /// <summary>
        /// CaseReferences is never assigned by this constructor, so it stays null unless a derived
        /// class sets it.
        /// </summary>
        public FieldsDataDTO.CaseReferenceInfo[] CaseReferences { get; protected set; }
        public FieldsDataDTO.FieldDeclaration[] FieldDeclarations { get; protected set; }
        /// <summary>
        /// This implementation carries no extension data.
        /// </summary>
        public ExtensionRecordDTO Data => null;
    }
}
