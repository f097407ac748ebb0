/*
 * Describes a resource read from a file and produces three pieces of generated code. AsVariable
 * gives a variable whose set-value action loads the list by name. BuildInitializationCode gives a
 * repository call that registers the file with its record columns and CSV delimiter.
 * BuildJavaScriptLoadCode gives a name-to-location pair. The constructor rejects anything but a
 * list of records and requires a CSV format, so the later casts to ListType and RecordType and the
 * reads of Format.CSV depend on those checks.
 */
using System;
using System.Linq;
using System.Text;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Variables;
using ListType = PrivaVia.F2.UIRules.Utility.Types.ListType;
using RecordType = PrivaVia.F2.UIRules.Utility.Types.RecordType;

using Variable = F2ExtensionGenerator.Base.Specification.Variables.Variable;

namespace F2ExtensionGenerator.Base.Specification.Resources
{
    /// <summary>
    /// A list of records read from a file in the resource directory; the extension sees it as a
    /// variable whose value is loaded through the resource repository.
    /// </summary>
    public class FileResource : IResource
    {
        public string Name { get; private set; }
        public ExpressionType Type { get; private set; }
        public string ClrType { get; private set; }
        public string Location { get; private set; }
        public DocumentFormat Format { get; private set; }
        private SubmissionExtension Extension { get; set; }

        public FileResource(string name, ExpressionType type, string clrType, string location, DocumentFormat format, SubmissionExtension ext)
        {
            // Only lists of records can be read from a file, one record a line.
            if (!(type is ListType listType) || !(listType.ItemType is RecordType))
                throw new ParserException("The resource '" + name + "' must have a list type whose items are records, not '" + type + "'.");
            // Throws when either the format or its CSV part is null.
            if (format?.CSV == null)
                throw new ParserException("The resource '" + name + "' has no format; CSV is the format supported.");
            Name = name;
            Type = type;
            ClrType = clrType;
            Location = location;
            Format = format;
            Extension = ext;
        }

        /// <summary>
        /// This cast cannot fail once the constructor has accepted the type.
        /// </summary>
        private RecordType ItemType => (RecordType)((ListType)Type).ItemType;

        public Variable AsVariable()
        {
            // The load expression is built from the list type's name, so a list type named
            // "Persons" and a resource named "people" give Persons.Load("people").
            return new Variable(Name, Name, Type, ClrType, null)
            {
                Action = new SetValueAction(Extension, Name, ((ListType)Type).Name + ".Load(\"" + Name + "\")", null, null, "", true, "")
            };
        }

        public void BuildInitializationCode(StringBuilder sb, int indent, string processName)
        {
            // The record's columns drive three parallel arrays in the generated call: names, base
            // type names and all-null defaults. Position i in each array describes the same
            // column, so a record with columns Name and Age yields two entries in every array.
            var properties = ItemType.Properties.Cast<IdentifierDefinition>().ToList();
            // Each indent level is two spaces here.
            sb.Append(new string(' ', indent * 2));
            // A null delimiter defaults to ";" at this point.
            sb.AppendLine("ResourceRepository.InitializeFile(" + Layouts.Base.EscapeForCSharpString(Name) + ", " + Layouts.Base.EscapeForCSharpString(processName) + ", " +
                Layouts.Base.EscapeForCSharpString(ItemType.Name) + ", " +
                "new string[] { " + string.Join(", ", properties.Select(p => Layouts.Base.EscapeForCSharpString(p.Name))) + " }, " +
                "new string[] { " + string.Join(", ", properties.Select(p => Layouts.Base.EscapeForCSharpString(p.Type.BaseType.ToString()))) + " }, " +
                "new object[] { " + string.Join(", ", properties.Select(p => "null")) + " }, " +
                Layouts.Base.EscapeForCSharpString(Location) + ", " +
                "new string[] { \"CSV\", " + Layouts.Base.EscapeForCSharpString(Format.CSV.Delimiter ?? ";") + " });");
        }

        public void BuildJavaScriptLoadCode(StringBuilder sb, int indent, string processName)
        {
            sb.Append(new string(' ', indent * 2));
            // Each pair ends with a comma, so lines from successive resources can be emitted one
            // after another inside the same initializer.
            sb.AppendLine("new KeyValuePair<string, string>(" + Layouts.Base.EscapeForCSharpString(Name) + ", " + Layouts.Base.EscapeForCSharpString(Location) + "),");
        }
    }
}
