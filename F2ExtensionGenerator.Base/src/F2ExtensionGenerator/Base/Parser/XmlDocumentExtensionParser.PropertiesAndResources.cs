/*
 * Turns parts of an extension XML definition into specification objects: content security
 * policies, script and style links, file resources with their document format, typed properties
 * and variables, and the page-visibility wiring for list properties. Each Parse method runs a
 * callback through ForeachElementInXPath, reads attributes with the required and optional helpers,
 * and collects results in a local list that it returns. Type strings are resolved either by the
 * dispatch in ParseProperties or by ParseTypeName, and both look up declared list, set and
 * enumeration types in ext.IdentifierScope, so those types must be registered before properties or
 * variables are parsed. Problems are reported through ErrorHandler, not through return values, and
 * each name is checked against the identifier rules and against earlier entries in the same list.
 */
using F2ExtensionGenerator.Base.Specification;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Layouts;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Resources;
using F2ExtensionGenerator.Base.Specification.Types;
using F2ExtensionGenerator.Base.Specification.Variables;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility.StringExtensions;


using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;

using Variable = F2ExtensionGenerator.Base.Specification.Variables.Variable;

using ListType = F2ExtensionGenerator.Base.Specification.Types.ListType;

using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;
using EnumerationType = F2ExtensionGenerator.Base.Specification.Types.EnumerationType;
using Constants = PrivaVia.F2.SelfService.Common.Constants;
namespace F2ExtensionGenerator.Base.Parser
{
    // Inside the namespace, so the alias wins over the OpenXml namespace of the same name.
    using DocumentFormat = F2ExtensionGenerator.Base.Specification.Resources.DocumentFormat;

    public partial class XmlDocumentExtensionParser : ExtensionParser, IExtensionParser
    {
        #region PageParsing

        /// <summary>
        /// Copies the visibility expressions of the layout pages that show this list property onto
        /// each property of its record type. That way a record field is also governed by whether
        /// its page is visible. The method needs ext.Layout.Pages to be filled, so it can only run
        /// after the layout is parsed.
        /// </summary>
        private void AddPageVisibilityExpressionsToListProperties(SubmissionExtension ext, ListProperty parentProperty)
        {
            // Find page expressions for pages contating the list property
            var pageAddtional = ext.Layout.Pages
                .Where(page =>
                    page.GetNextElement<ListField>()
                    .Any(lf => lf.Name == parentProperty.Name
                )).Select(page => new SetVisibleAction.AdditionalExprContext(
                    page.VisibleExpr,
                    page.PageNumber,
                    parentProperty.Name
                )).ToList();

            // If they exist, then check which of the records properties does not have a visibility action 
            // associated with their Visibility Expression, and then add a visibility action with the page expressions.
            if (pageAddtional.Count > 0 && pageAddtional.All(page => !string.IsNullOrEmpty(page.AdditionalExpr)))
            {
                // Runs only if at least one page holds the list and every one of those pages
                // supplies an expression. For example, a list shown on pages 2 and 3, both with
                // expressions, gives each record property two page contexts. If page 3 had no
                // expression, no record property would get any.
                foreach (var prop in parentProperty.MyRecordType.Properties.Cast<Property>())
                {
                    // An existing SetVisibleAction is reused, so page expressions join the
                    // property's own visibility rule instead of creating a second action.
                    var visAct = prop.Actions.OfType<SetVisibleAction>().FirstOrDefault();
                    if (visAct == null)
                    {
                        // There is no own expression here (null). The last argument is true when
                        // the property should lose its value while hidden, which mirrors
                        // HasValueWhenHidden.
                        visAct = new SetVisibleAction(ext, prop.Name, null, parentProperty.MyRecordType.Name, !prop.HasValueWhenHidden);
                        ((IActionItem)prop).AddAction(visAct);
                    }

                    // All matching pages are appended, so a field is tied to every page that shows
                    // the list.
                    visAct.PageExpressions.AddRange(pageAddtional);
                }
            }
        }

        #endregion PageParsing

        /// <summary>
        /// Builds one ContentSecurityPolicy per element the XPath selects, keeping the document
        /// order.
        /// </summary>
        private List<ContentSecurityPolicy> ParseContentSecurityPolicy(XmlDocument extensionXml, string path, SubmissionExtension ext)
        {
            var policies = new List<ContentSecurityPolicy>();
            ForeachElementInXPath(extensionXml, path, policyElement =>
            {
                var policy = ParseSinglePolicy(policyElement, ext);
                policies.Add(policy);
            });
            return policies;
        }

        /// <summary>
        /// Reads the required Directive attribute and the inner text of every x:Value child. A
        /// policy with no Value children gets an empty Values list.
        /// </summary>
        private ContentSecurityPolicy ParseSinglePolicy(XmlElement policyElement, SubmissionExtension ext)
        {
            var directive = GetRequiredAttributeValue(policyElement, "Directive");
            var values = new List<string>();
            ForeachElementInXPath(policyElement, "x:Value", valueElement =>
            {
                // InnerText is taken as is, without trimming, unlike the script and style links.
                var value = valueElement.InnerText;
                values.Add(value);
            });
            return new ContentSecurityPolicy
            {
                Directive = directive,
                Values = values
            };
        }

        /// <summary>
        /// Collects script or style references, one per element. Surrounding whitespace is trimmed
        /// before checking.
        /// </summary>
        private List<string> ParseScriptsOrStyles(XmlDocument extensionXml, string path, SubmissionExtension ext)
        {
            var links = new List<string>();
            ForeachElementInXPath(extensionXml, path, scriptElement =>
            {
                var href = scriptElement.InnerText.Trim();
                // A reference passes if it parses as an absolute URI or if it is a bare file name.
                // For example, "app.js" passes, because Path.GetFileName returns the same text.
                // "js/app.js" fails, because GetFileName returns only "app.js".
                if (!Uri.TryCreate(href, UriKind.Absolute, out var _) && Path.GetFileName(href) != href)
                    ErrorHandler.handleError(
                        $"The URL '{href}' is an invalid path. It needs to be an absolute path or just a file name.");
                // The link is added even after an error has been reported for it.
                links.Add(href);
            });

            return links;
        }

        /// <summary>
        /// Parses the resources section. Only File elements are understood, and each one is turned
        /// into a FileResource.
        /// </summary>
        private List<IResource> ParseResources(XmlDocument extensionXml, string path, SubmissionExtension ext)
        {
            var resources = new List<IResource>();

            ForeachElementInXPath(extensionXml, path, resourceElement =>
            {
                // This stays null for unknown element names and for file resources that failed to
                // build, and those are then not added.
                IResource resource = null;
                if (resourceElement.LocalName == "File")
                    resource = ParseFileResource(resourceElement, ext);
                else
                    ErrorHandler.handleException(
                        new ParserException($"Unexpected resource element '{resourceElement.Name}'.",
                            GetPathTo(resourceElement)));

                if (resource != null)
                {
                    // Names must pass the identifier rules within Constants.MaxIdentifierLength.
                    // The duplicate check compares names in lower case, so "Data" and "data"
                    // clash.
                    if (!IdentifierValidation.IdentifierIsValid(resource.Name, Constants.MaxIdentifierLength))
                        ErrorHandler.handleException(new ParserException(
                            $"Invalid resource name '{resource.Name}'. Resource names are restricted to certain characters and a maximum length of {Constants.MaxIdentifierLength}. See the documentation for identifier naming rules more detail.",
                            GetPathTo(resourceElement)));

                    else if (resources.Any(x => x.Name.ToLower() == resource.Name.ToLower()))
                        ErrorHandler.handleException(
                            new ParserException(
                                "There are multiple resources with the same name: '" + resource.Name + "'"));

                    // This runs after either check, so the resource is still added when an error
                    // has been reported.
                    resources.Add(resource);
                }
            });

            return resources;
        }

        /// <summary>
        /// Returns null for a null element or for a FileResource constructor that throws.
        /// ParseResources skips a null result.
        /// </summary>
        private IResource ParseFileResource(XmlElement fileElement, SubmissionExtension ext)
        {
            if (fileElement == null)
                return null;

            // All three of Name, Type and Location are required attributes.
            var name = GetRequiredAttributeValue(fileElement, "Name");
            var typeName = GetRequiredAttributeValue(fileElement, "Type");
            var location = GetRequiredAttributeValue(fileElement, "Location");

            // Type is passed to ParseTypeName without lowercasing, so it must match that method's
            // lowercase names exactly. The attribute part of the returned tuple is not used for
            // resources.
            var (clrType, type, clrAttribute) = ParseTypeName(ext, name, typeName, "");

            var format = ParseDocumentFormat(fileElement);

            try
            {
                return new FileResource(name, type, clrType, location, format, ext);
            }
            catch (Exception e)
            {
                // A constructor failure is reported through ErrorHandler instead of ending the
                // whole parse, and the method then returns null.
                ErrorHandler.handleException(e);
            }

            return null;
        }

        /// <summary>
        /// Reads the optional x:Format children. Only a CSV child is recognized, and other format
        /// elements are ignored. Without a Format element, a freshly constructed DocumentFormat
        /// with no CSV set is returned.
        /// </summary>
        private DocumentFormat ParseDocumentFormat(XmlNode resourceElement)
        {
            var format = new DocumentFormat();
            ForeachElementInXPath(resourceElement, "x:Format/*", formatElement =>
            {
                if (formatElement.LocalName == "CSV")
                {
                    // Delimiter is optional, so the CSV format may carry a null delimiter.
                    var delim = GetOptionalAttributeValue(formatElement, "Delimiter");
                    format.CSV = new CSVFormat
                    {
                        Delimiter = delim,
                    };
                }
            });
            return format;
        }

        /// <summary>
        /// Parses the property elements of the extension, or of one record type when recordName is
        /// given. recordName is only threaded into messages and property constructors.
        /// </summary>
        private List<Property> ParseProperties(XmlDocument extensionXml, string path, SubmissionExtension ext, string recordName = null)
        {
            var properties = new List<Property>();
            ForeachElementInXPath(extensionXml, path, propertyElement =>
            {
                // Type is matched case-insensitively against the built-in names first, and then
                // against declared set, enumeration and list types. For example, Type="Int"
                // becomes a SimpleProperty of IntegerType with CLR type "long?", display "Text"
                // and required by default. Type="Bool" gets "Checkbox" and is not required by
                // default.
                var typeName = GetRequiredAttributeValue(propertyElement, "Type");
                                
                // This stays null for an unknown type, so nothing is added for that element.
                Property p = null;
                if (typeName.ToLower() == "int")
                    p = ParseSimpleProperty(
                        propertyElement,
                        ext,
                        ExpressionType.IntegerType,
                        "long?",
                        "Text",
                        true,
                        recordName
                        );
                else if (typeName.ToLower() == "double")
                    p = ParseSimpleProperty(
                        propertyElement,
                        ext,
                        ExpressionType.DoubleType,
                        "double?",
                        "Text",
                        true,
                        recordName
                        );
                else if (typeName.ToLower() == "decimal")
                    p = ParseSimpleProperty(
                        propertyElement,
                        ext,
                        ExpressionType.DecimalType,
                        "decimal?",
                        "Text",
                        true,
                        recordName
                        );
                else if (typeName.ToLower() == "string")
                    p = ParseSimpleProperty(
                        propertyElement,
                        ext,
                        ExpressionType.StringType,
                        "string",
                        "Text",
                        true,
                        recordName
                        );
                else if (typeName.ToLower() == "text")
                    p = ParseSimpleProperty(
                        propertyElement,
                        ext,
                        ExpressionType.TextType,
                        "string",
                        "MultilineText",
                        true,
                        recordName
                        );
                else if (typeName.ToLower() == "bool")
                    p = ParseSimpleProperty(
                        propertyElement,
                        ext,
                        ExpressionType.BoolType,
                        "bool",
                        "Checkbox",
                        false,
                        recordName
                        );
                else if (typeName.ToLower() == "date")
                    p = ParseSimpleProperty(
                        propertyElement,
                        ext,
                        ExpressionType.DateType,
                        "DateTime?",
                        "DatePicker",
                        true,
                        recordName
                        );
                else if (typeName.ToLower() == "phonenumber")
                    p = ParseSimpleProperty(
                        propertyElement,
                        ext,
                        ExpressionType.PhoneNumberType,
                        "PhoneNumber",
                        "Text",
                        true,
                        recordName
                        );
                else if (typeName.ToLower() == "email")
                    p = ParseSimpleProperty(
                        propertyElement,
                        ext,
                        ExpressionType.EMailType,
                        "EMail",
                        "Text",
                        true,
                        recordName
                        );
                else if (typeName.ToLower() == "document")
                    p = ParseDocumentProperty(
                        propertyElement,
                        ext,
                        recordName
                        );
                else if (typeName.ToLower() == "set" || ext.IdentifierScope.IsSetType(typeName))
                    p = ParseSetProperty(
                        propertyElement,
                        ext,
                        ext.IdentifierScope.IsSetType(typeName),
                        recordName
                        );
                else if (ext.IdentifierScope.IsEnumerationType(typeName))
                    p = ParseEnumerationProperty(
                        propertyElement,
                        ext,
                        typeName,
                        recordName
                        );
                else if (ext.IdentifierScope.IsListType(typeName))
                    p = ParseListProperty(
                        propertyElement,
                        ext,
                        (ListType)ext.IdentifierScope.GetListType(typeName)
                        );
                else
                    ErrorHandler.handleException(new ParserException(
                            $"Unknown property type '{typeName}' for property '{GetRequiredAttributeValue(propertyElement, "Name")}'{(recordName != null ? " in record '" + recordName + "'" : "")}.",
                            GetPathTo(propertyElement)));

                // Rejection order: an invalid identifier, then a case-insensitive duplicate within
                // this list, then a clash with a variable, then a clash with a declared type name.
                // A property is added only when none of these apply.
                if (p != null)
                {
                    if (!IdentifierValidation.IdentifierIsValid(p.Name, Constants.MaxIdentifierLength))
                        ErrorHandler.handleException(new ParserException(
                                $"Invalid property name '{p.Name}'. Property names are restricted to certain characters, and a maximum length of {Constants.MaxIdentifierLength}. See the documentation for identifier naming rules for more detail.",
                                GetPathTo(propertyElement)));

                    else if (properties.Any(x => x.Name.ToLower() == p.Name.ToLower()))
                        ErrorHandler.handleException(new ParserException(
                            "There are multiple properties" + (recordName != null ? " in the recordtype '" + recordName + "'" : string.Empty) + " with the name: '" + p.Name + "'"));

                    else if (ext.IdentifierScope.IsVariable(p.Name))
                        ErrorHandler.handleException(
                            new ParserException(
                                "There is a property and a variable" + (recordName != null ? " in the recordtype '" + recordName + "'" : string.Empty) + " with the same name: '" + p.Name + "'"));
                    else if (ext.IdentifierScope.IsDeclaredTypeName(p.Name))
                        ErrorHandler.handleException(
                            new ParserException(
                                "There is a property and a type" + (recordName != null ? " in the recordtype '" + recordName + "'" : string.Empty) + " with the same name: '" + p.Name + "'"));
                    else
                        properties.Add(p);
                }
            });
            return properties;
        }

        /// <summary>
        /// Parses variable declarations. A variable gets its starting value from a generated
        /// SetValueAction instead of from a default field.
        /// </summary>
        private List<Variable> ParseVariables(XmlNode extensionXml, string path, SubmissionExtension ext, string recordTypeName = null)
        {
            // This is a message suffix naming the record type. It stays empty at extension level.
            var inRecord = !string.IsNullOrEmpty(recordTypeName) ? " in the record type '" + recordTypeName + "'" : string.Empty;

            var variables = new List<Variable>();
            ForeachElementInXPath(extensionXml, path, variableElement =>
            {
                var name = GetRequiredAttributeValue(variableElement, "Name");
                // Lowercased here because ParseTypeName compares against lowercase names.
                var typename = GetRequiredAttributeValue(variableElement, "Type").ToLower();
                var title = GetOptionalAttributeValue(variableElement, "Title");
                var defaultAttr = GetOptionalAttributeValue(variableElement, "Value");
                // The value can also come from a child Value element. Its text is used when the
                // Value attribute is missing or empty.
                var valueElement = variableElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(xmlElement => xmlElement.Name == "Value")?.InnerText;


                // A variable with no value at all is reported and skipped. The return leaves only
                // this element's callback, and the loop goes on.
                if (defaultAttr.IsNullOrEmpty() && valueElement.IsNullOrEmpty())
                {
                    ErrorHandler.handleError("Missing 'Value' field in variable " + name);
                    return;
                }

                if (!defaultAttr.IsNullOrEmpty() && !valueElement.IsNullOrEmpty())
                {
                    // Both sources are only reported. The attribute still wins in the next step.
                    ErrorHandler.handleError("Redundant values supplied to variable. Remove either the attribute or element 'Value' in varaible " + name +".");
                }

                // For example, Value="5" together with a <Value>7</Value> child gives "5".
                var defaultValue = defaultAttr.IsNullOrEmpty() ? valueElement : defaultAttr;
                    

                if (!IdentifierValidation.IdentifierIsValid(name, Constants.MaxIdentifierLength))
                    ErrorHandler.handleException(new ParserException(
                            $"Invalid variable name '{name}'. Variable names are restricted to certain characters, and a maximum length of {Constants.MaxIdentifierLength}. See the documentation for identifier naming rules for more detail.",
                            GetPathTo(variableElement)));

                // An unsupported type still returns a result, with UnknownType and a placeholder
                // CLR name, so a Variable is still built.
                var (clrType, type, control) = ParseTypeName(ext, name, typename, inRecord);

                // The SetValueAction gets the record type name, or an empty string at extension
                // level.
                var variable = new Variable(name, title, type, clrType, control)
                {
                    Action = new SetValueAction(ext, name, defaultValue, null, null, recordTypeName??"", true, "")
                };

                // Unlike properties, duplicate variable names are compared with exact case.
                if (variables.Any(x => x.Name == variable.Name))
                    ErrorHandler.handleError("There are multiple variables with the name '" + variable.Name + "'" + inRecord + ".");
                else if (ext.IdentifierScope.IsDeclaredTypeName(variable.Name))
                    ErrorHandler.handleException(
                        new ParserException(
                            "There is a variable and a type" + inRecord + " with the same name: '" + variable.Name + "'"));
                else
                    variables.Add(variable);
            });

            return variables;
        }

        /// <summary>
        /// Maps an expression type to the C# type name used in generated code. Numbers and dates
        /// are nullable and bool is not. Types not listed here, such as phone numbers or lists,
        /// throw NotImplementedException.
        /// </summary>
        private string getClrTypeName(ExpressionType type)
        {
            if (type == ExpressionType.BoolType) return "bool";
            if (type == ExpressionType.IntegerType) return "long?";
            if (type == ExpressionType.DoubleType) return "double?";
            if (type == ExpressionType.DecimalType) return "decimal?";
            if (type == ExpressionType.DateType) return "DateTime?";
            if (type == ExpressionType.StringType) return "string";
            if (type == ExpressionType.StringType) return "string";
            if (type == ExpressionType.TextType) return "string";
            if (type == ExpressionType.TimeSpanType) return "TimeSpan";
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves a lowercase type name for variables and file resources. It returns the CLR type
        /// name, the expression type and optional attribute text for the generated member. Unlike
        /// ParseProperties, it does not lowercase its input and supports timespan but not sets or
        /// enumerations.
        /// </summary>
        private (string clrTypeName, ExpressionType exprType, string clrAttribute) ParseTypeName(SubmissionExtension ext, string elementName, string typeName, string inRecord)
        {
            string clrTypeName;
            ExpressionType type;
            string clrAttribute = null;

            if (typeName == "bool")
            {
                clrTypeName = "bool";
                type = ExpressionType.BoolType;
            }
            else if (typeName == "int")
            {
                clrTypeName = "long?";
                type = ExpressionType.IntegerType;
            }
            else if (typeName == "double")
            {
                clrTypeName = "double?";
                type = ExpressionType.DoubleType;
            }
            else if (typeName == "decimal")
            {
                clrTypeName = "decimal?";
                type = ExpressionType.DecimalType;
            }
            else if (typeName == "date")
            {
                clrTypeName = "DateTime?";
                type = ExpressionType.DateType;
                // Two attributes joined by CRLF plus indentation, so they land on separate lines
                // above the generated member.
                clrAttribute = "[UIHint(\"DatePickerInput\")]\r\n    [DataType(DataType.Date)]";
            } 
            else if (typeName == "string")
            {
                clrTypeName = "string";
                type = ExpressionType.StringType;
            }
            else if (typeName == "text")
            {
                clrTypeName = "string";
                type = ExpressionType.TextType;
                clrAttribute = @"[UIHint(""MultilineText"")]";
            }
            else if (typeName == "timespan")
            {
                clrTypeName = "TimeSpan";
                type = ExpressionType.TimeSpanType;
            }
            else if (ext.IdentifierScope.IsListType(typeName))
            {
                type = ext.IdentifierScope.GetListType(typeName);
                // A list maps to a generic List of its item record's class name. For example, an
                // item class named Child gives "List<Child>".
                clrTypeName = "List<" + ((RecordType)((ListType) type).ItemType).ClassName + ">";
            }
            else
            {
                // The error is reported, and the method still returns so that callers can keep
                // going.
                ErrorHandler.handleError("Unsupported type '" + typeName + "' for variable '" + elementName + "'" + inRecord + ".");
                return ("unkown", ExpressionType.UnknownType, clrAttribute);
            }

            return (clrTypeName, type, clrAttribute);
        }

        #region Property parsing

        /// <summary>
        /// Builds a property of a scalar type. The caller chooses the expression type, the CLR type
        /// name, the fallback display type and whether it is required by default.
        /// </summary>
        private SimpleProperty ParseSimpleProperty(
            XmlElement propertyElement, 
            SubmissionExtension ext,
            ExpressionType type, 
            string clrTypeName, 
            string defaultDisplayTypeName, 
            bool defaultRequired, 
            string recordName
            )
        {
            var name = GetRequiredAttributeValue(propertyElement, "Name");

            // DefaultValue takes precedence, and Default is used only when DefaultValue is
            // missing.
            var defaultValue = GetOptionalAttributeValue(propertyElement,"DefaultValue") ?? GetOptionalAttributeValue(propertyElement, "Default");

            // When HasValueWhenHidden is absent, it is false. So by default, generated actions
            // treat hiding the field as clearing its value.
            var hasValueWhenHidden = GetOptionalBoolAttributeValue(propertyElement, "HasValueWhenHidden")?? false;

            // Validation parsing also yields defaultActions through its out parameter. They can
            // only be attached once the object exists.
            var property = new SimpleProperty(
                ext, 
                name,
                GetRequiredAttributeValue(propertyElement, "Title"),
                type,
                clrTypeName,
                defaultValue,
                recordName
                )
            {
                DisplayType = CreateDisplayTypeFromAttribute(propertyElement, defaultDisplayTypeName, name),
                HasValueWhenHidden = hasValueWhenHidden,
                AllowExternalDefaultValue = GetOptionalBoolAttributeValue(propertyElement, "AllowExternalDefaultValue")?? false,
                Validations = CreateValidationsFromElement(ext, type, propertyElement, defaultRequired, name, recordName, out var defaultActions),
                Actions = CreateActionsFromElement(name, propertyElement, ext, !hasValueWhenHidden, false, recordName),
                Description = GetOptionalAttributeValueOrSingleNodeInnerText(propertyElement, "Description", ""),
                ToolTip = GetOptionalAttributeValueOrSingleNodeInnerText(propertyElement, "HelpText", "")
            };

            // These are added through IActionItem after the initializer has set Actions, so they
            // join the actions parsed from the element.
            foreach (var action in defaultActions) ((IActionItem)property).AddAction(action);

            return property;
        }

        /// <summary>
        /// Builds an enumeration-typed property. Its type comes from IdentifierScope, it displays
        /// as RadioButtonList by default and it is required by default.
        /// </summary>
        private EnumerationProperty ParseEnumerationProperty(XmlElement enumerationElement, SubmissionExtension ext, string typeName, string recordName)
        {
            var name = GetRequiredAttributeValue(enumerationElement, "Name");

            var defaultValue = GetOptionalAttributeValue(enumerationElement, "DefaultValue") ?? GetOptionalAttributeValue(enumerationElement, "Default");

            // ParseProperties reaches this only after IsEnumerationType matched typeName, so the
            // lookup is expected to succeed.
            var type = (EnumerationType)ext.IdentifierScope.GetEnumerationType(typeName);

            var hasValueWhenHidden = GetOptionalBoolAttributeValue(enumerationElement, "HasValueWhenHidden")?? false;

            var property = new EnumerationProperty(
                ext,
                name,
                GetRequiredAttributeValue(enumerationElement, "Title"),
                defaultValue,
                type,
                recordName)
            {
                Description = GetOptionalAttributeValueOrSingleNodeInnerText(enumerationElement, "Description", ""),
                ToolTip = GetOptionalAttributeValueOrSingleNodeInnerText(enumerationElement, "HelpText", ""),
                DisplayType = CreateDisplayTypeFromAttribute(enumerationElement, "RadioButtonList", name),
                HasValueWhenHidden = hasValueWhenHidden,
                AllowExternalDefaultValue = GetOptionalBoolAttributeValue(enumerationElement, "AllowExternalDefaultValue") ?? false,
                Validations = CreateValidationsFromElement(ext, type, enumerationElement, true, name, recordName, out var defaultActions),
                Actions = CreateActionsFromElement(name, enumerationElement, ext, !hasValueWhenHidden, false, recordName)
            };
            // Validation-derived actions are attached after construction, as for simple
            // properties.
            foreach (var action in defaultActions) ((IActionItem)property).AddAction(action);

            return property;
        }

        /// <summary>
        /// Builds a property holding a list of records. It has no default value, uses the Layout
        /// display type by default and is required by default.
        /// </summary>
        private ListProperty ParseListProperty(XmlElement listElement, SubmissionExtension ext, ListType list)
        {
            var name = GetRequiredAttributeValue(listElement, "Name");
            var hasValueWhenHidden = GetOptionalBoolAttributeValue(listElement, "HasValueWhenHidden") ?? false;
            // No record name is passed anywhere for lists. The true argument to
            // CreateActionsFromElement marks these actions as belonging to a list, unlike the
            // false used for simple and enumeration properties.
            var property = new ListProperty(
                ext,
                name,
                GetRequiredAttributeValue(listElement, "Title"),
                null,
                list)
            {
                Description = GetOptionalAttributeValueOrSingleNodeInnerText(listElement, "Description", ""),
                ToolTip = GetOptionalAttributeValueOrSingleNodeInnerText(listElement, "HelpText", ""),
                DisplayType = CreateDisplayTypeFromAttribute(listElement, "Layout", name),
                HasValueWhenHidden = hasValueWhenHidden,
                Validations = CreateValidationsFromElement(ext, list, listElement, true, name, null, out var defaultActions),
                Actions = CreateActionsFromElement(name, listElement, ext, !hasValueWhenHidden, true)
            };
            // Attaches the actions produced by validation parsing, in the same way as the other
            // property kinds.
            foreach (var action in defaultActions) ((IActionItem)property).AddAction(action);

            return property;
        }

        #endregion Property parsing
    }
}
