/*
 * Validates one self-service task property read from guide XML, given by its PropertyName, Expr
 * and Type attributes. Check first resolves Type to an expression type. A name the builtin lookup
 * does not know, but which the field definitions register as a set type, becomes Set, and the name
 * is also looked up as an enumeration. If the base type is accepted, or an enumeration exists,
 * Expr is checked through args.VarUtil against the matching record scope and the collected
 * problems are added to args.Errors. Otherwise a single invalid-type error is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SelfServiceTaskPropertyDefinition
    {
        /// <summary>
        /// Base types for which Expr is checked; any other type is reported as invalid. Because
        /// Unknown is in the list, a Type that the builtin lookup does not recognise still goes
        /// on to the expression check.
        /// </summary>
        [XmlIgnore]
        private static readonly ExpressionType.TypeId[] validTypes = new[]
            {
                ExpressionType.TypeId.Unknown,
                ExpressionType.TypeId.Bool,
                ExpressionType.TypeId.String,
                ExpressionType.TypeId.Set,
                ExpressionType.TypeId.EnumerationType,
                ExpressionType.TypeId.Integer,
                ExpressionType.TypeId.Date,
                ExpressionType.TypeId.Decimal
            };

        [XmlAttribute("PropertyName")]
        public string PropertyName { get; set; }

        [XmlAttribute("Expr")]
        public string Expr { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        /// <summary>
        /// Shorthand for a property that sits outside any list property, so no list type narrows
        /// the record scope and no list type appears in error text.
        /// </summary>
        public virtual void Check(CheckArgs args, string taskTitle)
        {
            Check(args, taskTitle, null);
        }

        /// <summary>
        /// listPropertyTypeName, when non-null, names the list type whose record type becomes the
        /// scope for Expr, and it is also mentioned in every error this method reports.
        /// </summary>
        public virtual void Check(CheckArgs args, string taskTitle, string listPropertyTypeName)
        {
            var type = TypeDeclarations.GetBuiltinType(Type);
            if (type == ExpressionType.UnknownType && args.FieldDefinitions.GetSetType(Type) != null)
            {
                type = new ExpressionType(ExpressionType.TypeId.Set);
            }
            // A match here lets the property through even when its builtin base type is not in
            // validTypes.
            var enumeration = args.FieldDefinitions.GetEnumerationType(Type);

            if (validTypes.Contains(type.BaseType) || (enumeration != null))
            {
                var referencedRecordTypes = new List<string>();
                var remoteCheckErrors = new List<string>();
                var contextType = args.FieldDefinitions.GetListType(listPropertyTypeName);
                var subRecordType = (contextType != null) ? contextType.RecordType : null;
                // RecordScope is cast to InfoTypeDefinition, and its Name is used as the data
                // source record type when no list record type applies.
                var record = (InfoTypeDefinition) args.RecordScope;
                var dataSourceRecordType = (record != null) ? record.Name : null;
                // At most one record type is passed on, and the list's record type wins over the
                // data source record, so inside a list property Expr is resolved against the list
                // row's fields. When neither exists the list stays empty.
                if (subRecordType != null)
                {
                    referencedRecordTypes.Add(subRecordType);
                }
                else if (dataSourceRecordType != null)
                {
                    referencedRecordTypes.Add(dataSourceRecordType);
                }
                // Context prefix for any error the expression check reports, for example "Expr 'x'
                // for Property 'P' in ListProperty list type 'L' in SelfServiceTask 'T'".
                var errorMsg = string.Format("Expr '{0}' for Property '{1}'", Expr, PropertyName)
                    + ((listPropertyTypeName != null) ? " in ListProperty list type '" + listPropertyTypeName + "'" : "")
                    + ((dataSourceRecordType != null)
                           ? " in DataSource record type '" + (((InfoTypeDefinition) args.RecordScope))?.Name + "'"
                           : "") + " in SelfServiceTask '" + taskTitle + "'";

                // Type is passed as the expected type of Expr, together with the guide's named
                // variables, record types, variables, dynamic identifiers and field definitions.
                // Problems come back through remoteCheckErrors rather than args.Errors.
                args.VarUtil.CheckTaskManagementVar(
                    Expr, CheckVarArgs.StandardVarNamer, Type, errorMsg, args.DistinctNamedVars, 
                    args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey,
                    referencedRecordTypes, remoteCheckErrors, args.FieldDefinitions);
                CheckError.AddErrors(args.Errors, remoteCheckErrors);
            }
            else
            {
                // The two messages differ only in naming the list type when the property sits
                // inside a list property.
                if (listPropertyTypeName == null)
                args.Errors.Add(new CheckError(
                                    String.Format(
                                        "The Property '{0}' in SelfServiceTask '{1}' has an invalid type: '{2}'",
                                        PropertyName, taskTitle, Type)));
                else 
                    args.Errors.Add(new CheckError(
                                        String.Format(
                                            "The Property '{0}' in list type '{3}' in SelfServiceTask '{1}' has an invalid type: '{2}'",
                                            PropertyName, taskTitle, Type, listPropertyTypeName)));
            }
        }
    }
}
