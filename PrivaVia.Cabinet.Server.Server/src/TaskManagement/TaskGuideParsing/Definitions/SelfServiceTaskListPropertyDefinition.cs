/*
 * Validates a list-typed property of a self-service task. Its Type must name a list type among the
 * field definitions, and its expression is then checked as a variable of that type in the current
 * record scope. Afterwards each nested record property is checked and given the list type name.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SelfServiceTaskListPropertyDefinition : SelfServiceTaskPropertyDefinition
    {
        [XmlArray(nameof(RecordProperties))]
        [XmlArrayItem("Property")]
        public List<SelfServiceTaskPropertyDefinition> RecordProperties { get; set; }

        public override void Check(CheckArgs args, string taskTitle)
        {
            var expectedType = TypeDeclarations.GetBuiltinType(Type);
            // Matched by exact name: Type 'Contacts' finds a list type named 'Contacts', while a
            // name with no list type, such as a misspelled one, falls to the invalid type error.
            var listType = args.FieldDefinitions.Types.OfType<ListTypeDefinition>().FirstOrDefault(l => l.Name == Type);
            if(listType != null) {
                var localErrors = new List<string>();
                var varTypeName = $"Expr '{Expr}' for ListProperty '{PropertyName}' in SelfServiceTask '{taskTitle}'";
                // Errors go to a local list first and are added to args.Errors together
                // afterwards.
                args.VarUtil.CheckTaskManagementVar(Expr,
                                                    CheckVarArgs.StandardVarNamer,
                                                    Type,
                                                    varTypeName,
                                                    args.DistinctNamedVars,
                                                    args.RecordTypes,
                                                    args.Variables,
                                                    args.Variants?.DynamicIdentifiers,
                                                    args.GuideKey,
                                                    args.RecordScope != null ? new List<string> { args.RecordScope.Name } : new List<string> (),
                                                    localErrors,
                                                    args.FieldDefinitions);
                CheckError.AddErrors(args.Errors, localErrors);
            }
            else
            {
                args.Errors.Add(new CheckError($"The ListProperty '{PropertyName}' in SelfServiceTask '{taskTitle}' has an invalid type: '{Type}'"));
            }


            // Record properties are checked even when the list type was invalid, each receiving
            // Type as its list type name.
            foreach (var recordProperty in RecordProperties.DefaultEmpty())
                recordProperty.Check(args, taskTitle, Type);
        }
    }
}
