/*
 * A field definition deserialized from XML, carrying name, type name, display settings, validators
 * and expressions, plus a copy constructor. Its typed default values resolve the Type name against
 * an InfoFieldsDefinition. A bool or a set type gets a fixed empty value, and other defaults are
 * coerced through a throwaway IdentifierDeclarations scope. PostProcessField stamps the file name
 * and is overridden for record members.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using PrivaVia.F2.UIRules.Utility;
    using PrivaVia.F2.UIRules.Utility.Types;
    using PrivaVia.F2.UIRules.Utility.Values;
    using PrivaVia.Product.F2.Common.TaskManagement.Utility;
    using System;
    using System.Linq;
    using System.Xml.Serialization;

    public class InfoFieldDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        /// <summary>
        /// The reference kind of an expression; IdentifierReference hashes and compares on it
        /// together with the name.
        /// </summary>
        public enum ReferenceType
        {
            Direct,
            Indirect
        }

        [XmlAttribute("ReferenceType")]
        public ReferenceType ExpressionReferenceType { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("DefaultValue")]
        public string DefaultValue { get; set; }

        [XmlAttribute("HelpText")]
        public string HelpTextAttribute { get; set; }

        [XmlAttribute("Orientation")]
        public string Orientation { get; set; }

        [XmlAttribute("DisplayType")]
        public string DisplayType { get; set; }

        /// <summary>
        /// Not serialized; set only by PostProcessField.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        [XmlElement("StringLength")]
        public StringLengthDefinition StringLengthValidator { get; set; }

        [XmlElement("Regex")]
        public RegexValidatorDefinition RegexValidator { get; set; }

        [XmlElement("Writable")]
        public ExpressionDefinition Writable { get; set; }

        [XmlElement("ItemVisible")]
        public EnumItemVisibility.ItemVisibleDefinition ItemVisible { get; set; }

        [XmlElement("HelpText")]
        public string HelpTextElement { get; set; }

        /// <summary>
        /// Help text, if any (there's no default);
        /// </summary>
        [XmlIgnore]
        public string HelpText => HelpTextAttribute ?? HelpTextElement;

        [XmlElement]
        public bool LayoutOnly { get; set; }

        public InfoFieldDefinition()
        {
        }

        /// <summary>
        /// Validators and ItemVisible are cloned through their own copy constructors, so edits to
        /// them on the copy do not reach the source.
        /// </summary>
        public InfoFieldDefinition(InfoFieldDefinition src)
        {
            Name = src.Name;
            Type = src.Type;
            ExpressionReferenceType = src.ExpressionReferenceType;
            Title = src.Title;
            DefaultValue = src.DefaultValue;
            Orientation = src.Orientation;
            DisplayType = src.DisplayType;
            FileName = src.FileName;
            if (src.StringLengthValidator != null) StringLengthValidator = new StringLengthDefinition(src.StringLengthValidator);
            if (src.RegexValidator != null) RegexValidator = new RegexValidatorDefinition(src.RegexValidator);
            // Writable is shared with the source, not copied, unlike the validators and
            // ItemVisible; LayoutOnly is copied as a plain value.
            Writable = src.Writable;
            LayoutOnly = src.LayoutOnly;
            HelpTextAttribute = src.HelpTextAttribute;
            HelpTextElement = src.HelpTextElement;
            if (src.ItemVisible != null) ItemVisible = new EnumItemVisibility.ItemVisibleDefinition(src.ItemVisible);
        }

        /// <summary>
        /// Virtual so that subclasses can keep more context; the base ignores parentRecordType.
        /// </summary>
        public virtual void PostProcessField(string fileName, string parentRecordType)
        {
            FileName = fileName;
        }


        /// <summary>
        /// The typed default value or empty of the RecordField.
        /// </summary>
        /// <param name="fieldDefinitions">The field definitions.</param>
        /// <returns></returns>
        public object TypedDefaultValueOrEmpty(InfoFieldsDefinition fieldDefinitions) => this.DefaultValue is null ? TypedEmptyValue(fieldDefinitions) : TypedDefaultValue(fieldDefinitions);

        /// <summary>
        /// Finds the empty value instance for the type of this RecordField.
        /// </summary>
        /// <param name="fieldDefinitions">The field definitions.</param>
        /// <returns></returns>
        public object TypedEmptyValue(InfoFieldsDefinition fieldDefinitions)
        {
            // Checked before the type lookup, so "bool" in any letter case gives false even
            // without a Types entry.
            if (Type.Equals("bool", StringComparison.InvariantCultureIgnoreCase))
                return false;

            var t = fieldDefinitions.GetInfoType(Type);

            // A set type yields a set with no value; every other type, enumerations included,
            // yields null.
            if (t is SetTypeDefinition st)
                return GetSetValue(st);

            return null;
        }

        /// <summary>
        /// Returns a typed value from DefaultValue for the type of this RecordField.
        /// </summary>
        /// <param name="fieldDefinitions">The field definitions.</param>
        /// <returns></returns>
        public object TypedDefaultValue(InfoFieldsDefinition fieldDefinitions)
        {
            // A fresh declaration scope on each call, so nothing declared here outlives this
            // method.
            var cache = new IdentifierDeclarations(TaskManagementReferenceTypes.CaseOnly, null);

            var t = fieldDefinitions.GetInfoType(Type);

            // Set types skip coercion and wrap the raw DefaultValue string.
            if (t is SetTypeDefinition st)
                return GetSetValue(st, DefaultValue);

            // The property is named after the type itself, and coercion below targets that
            // property.
            var name = Type;

            cache.DeclareProperty(name, Type, true);

            // If declaring by type name did not leave a property under that name, one is declared
            // here from the looked-up type definition.
            if (!cache.IsProperty(name))
            {
                // A type name with no Types entry falls back to a string property.
                if (t == null)
                {
                    cache.DeclareProperty(new Property(name, ExpressionType.StringType, false));
                }
                else if (t is EnumerationTypeDefinition et)
                {
                    // Items are passed as Title and Value pairs, so coercion sees the
                    // enumeration's own items.
                    var enumT = cache.DeclareEnumerationType(new EnumerationType(et.Name, et.EnumerationItems.Select(i => new EnumerationItem(i.Title, i.Value))));
                    cache.DeclareProperty(new Property(name, enumT, false));
                }
                else
                {
                    cache.DeclareProperty(new Property(name, ExpressionType.StringType, false));
                }

            }

            return cache.Coerce(name, DefaultValue, false, true);
        }

        /// <summary>
        /// value defaults to null, which TypedEmptyValue uses to get an empty set.
        /// </summary>
        private SetValue GetSetValue(SetTypeDefinition setType, string value = null)
            => new(value, setType.EnumType);
    }
}
