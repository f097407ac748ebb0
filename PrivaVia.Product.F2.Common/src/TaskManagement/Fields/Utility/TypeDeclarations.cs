/*
 * Classifies the type names used in field definitions. The constructor sorts each declared type of
 * an InfoFieldsDefinition into enumeration, set, record or list name sets, and stores the given
 * reference type names. GetFieldType checks those declared sets first, then the reference and
 * basic names in lower case, and falls back to Unknown. Separate static helpers map built-in names
 * to expression types and recognize the built-in reference type and a built-in member name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility
{
    public class TypeDeclarations
    {
        public enum FieldType
        {
            Bool,
            Int,
            Decimal,
            Double,
            Date,
            String,
            Document,
            Enumeration,
            Record,
            List,
            Set,
            Reference,
            Unknown
        }

        /// <summary>
        /// These sets use the default case-sensitive comparer, so declared names must match
        /// exactly.
        /// </summary>
        HashSet<string> EnumerationTypes { get; set; }
        HashSet<string> SetTypes { get; set; }
        HashSet<string> RecordTypes { get; set; }
        HashSet<string> ListTypes { get; set; }
        HashSet<string> ReferenceTypes { get; set; }        

        public FieldType GetFieldType(string typeName)
        {
            // Declared kinds are checked before the basic names, so a type declared under the name
            // "int" is classified as its declared kind. A name declared as two kinds takes the
            // first match in this order.
            if (EnumerationTypes.Contains(typeName))
                return FieldType.Enumeration;
            else if (SetTypes.Contains(typeName))
                return FieldType.Set;
            else if (RecordTypes.Contains(typeName))
                return FieldType.Record;
            else if (ListTypes.Contains(typeName))
                return FieldType.List;
            else
            {
                // Only the lower-cased name is looked up from here on, so with a default comparer
                // only lower-case entries in ReferenceTypes can match.
                var lowercaseTypeName = typeName.ToLower();
                if (ReferenceTypes.Contains(lowercaseTypeName))
                    return FieldType.Reference;
                else
                {
                    // For example, "Text" lowers to "text" and maps to String, while "timespan"
                    // has no entry in BasicTypes and comes back as Unknown here, even though
                    // GetBuiltinType maps it.
                    if(BasicTypes.TryGetValue(lowercaseTypeName, out var fieldType))
                        return fieldType;
                    else
                        return FieldType.Unknown;
                }
            }
        }

        /// <summary>
        /// The keys are lower case because lookups use the lowered name.
        /// </summary>
        private Dictionary<string, FieldType> BasicTypes = new Dictionary<string, FieldType>()
        {
            {"bool", FieldType.Bool},
            {"int", FieldType.Int},
            {"decimal", FieldType.Decimal},
            {"double", FieldType.Double},
            {"date", FieldType.Date},
            {"string", FieldType.String},
            {"text", FieldType.String}, // mapped to string
            {"document", FieldType.Document},
            {"phonenumber",FieldType.String}, // mapped to string
            {"email", FieldType.String} // mapped to string
        };

        /// <summary>
        /// A null referenceTypes becomes an empty set. A non-null set is stored as given rather
        /// than copied, so later changes made by the caller are visible here.
        /// </summary>
        public TypeDeclarations(InfoFieldsDefinition infoFields, HashSet<string> referenceTypes)
        {
            EnumerationTypes = new HashSet<string>();
            SetTypes = new HashSet<string>();
            RecordTypes = new HashSet<string>();
            ListTypes =  new HashSet<string>();
            ReferenceTypes = referenceTypes ?? new HashSet<string>();

            // A null definition or a null type list leaves the four declared sets empty, so only
            // reference and basic names can be classified.
            if(infoFields != null && infoFields.Types != null)
            {
                foreach(var type in infoFields.Types)
                {
                    // A type that matches none of the four kinds is not recorded, and a repeated
                    // name is stored only once by the HashSet.
                    if(type is EnumerationTypeDefinition)
                        EnumerationTypes.Add(type.Name);
                    else if (type is SetTypeDefinition)
                        SetTypes.Add(type.Name);
                    else if (type is RecordTypeDefinition)
                        RecordTypes.Add(type.Name);
                    else if (type is ListTypeDefinition)
                        ListTypes.Add(type.Name);
                }
            }
        }

        public static bool IsBuiltinReferenceType(string typeName)
        {
            // Uses an ordinal case-insensitive comparison, so "Case" and "CASE" both match.
            return string.Equals(typeName, "case", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsBuiltinType(string typeName)
        {
            // Shares GetBuiltinType's lower-casing, so a null name throws here as well.
            return GetBuiltinType(typeName).BaseType != ExpressionType.TypeId.Unknown;
        }

        public static ExpressionType GetBuiltinType(string typeName)
        {
            // Matching uses the lower-cased name, so "Bool" and "BOOL" both resolve, and a null
            // name throws.
            typeName = typeName.ToLower();
            // This chain also recognizes "timespan". The "document" case returns a new
            // DocumentType on each call, while the other cases return ExpressionType's static
            // members.
            if (typeName == "bool")
                return ExpressionType.BoolType;
            else if (typeName == "text" || typeName == "string")
                return ExpressionType.StringType;
            else if (typeName == "date")
                return ExpressionType.DateType;
            else if (typeName == "int")
                return ExpressionType.IntegerType;
            else if (typeName == "decimal")
                return ExpressionType.DecimalType;
            else if (typeName == "document")
                return new DocumentType();
            else if (typeName == "double")
                return ExpressionType.DoubleType;
            else if (typeName == "timespan")
                return ExpressionType.TimeSpanType;
            else if (typeName == "phonenumber")
                return ExpressionType.PhoneNumberType;
            else if (typeName == "email")
                return ExpressionType.EMailType;
            else
                return ExpressionType.UnknownType;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against a one-entry list, so only "EmptyValue"
        /// returns true.
        /// </summary>
        public static bool IsBuiltInMember(string memberName)
        {
            var builtinNames = new string[] { "EmptyValue" };
            return builtinNames.Contains(memberName);
        }
    }
}
