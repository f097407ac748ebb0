/*
 * Gives the XML extension parser its shared reading and checking helpers. They read required or
 * optional attributes and child-element text as strings, integers, booleans, enums, doubles and
 * decimals. Problems go to ErrorHandler, and many messages carry a location built by GetPathTo.
 * Other helpers parse inline validators and check validation references against the extension's
 * identifier scope, and ReadOnly expressions can be turned into automatically declared variables.
 * All XPath queries go through NSMgr, so element names carry the "x:" prefix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using PrivaVia;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.SelfService.Common.DataTypes;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Parsing;
using PrivaVia.Utility.XmlExtensions;
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.Products;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.InternalValidators;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Types;
using F2ExtensionGenerator.Base.Specification.Variables;

using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;

using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;

namespace F2ExtensionGenerator.Base.Parser
{
    public partial class XmlDocumentExtensionParser : ExtensionParser, IExtensionParser
    {
        #region Helper methods

        private ReactionType ParseReactionTypeFromString(string reaction)
        {
            // Enum.Parse is case-sensitive here and also accepts numeric strings; an unknown name
            // throws ArgumentException directly instead of going through ErrorHandler.
            return (ReactionType)Enum.Parse(typeof(ReactionType), reaction);
        }

        private List<InlineValidator> ParseInlineValidators(XmlDocument extensionXml, IExtensionIdentifierInfo ext)
        {
            // The absolute XPath takes validators only from the top-level Validators section, and
            // no record type is passed, so each For attribute is checked against the extension's
            // own scope.
            var validators = extensionXml
                .SelectElements("//x:F2Extension/x:Validators/x:InlineValidator", NSMgr)
                .Select(element => ParseInlineValidator(element, ext))
                .ToList();

            // Names must be unique across the extension-level validators; a false result from
            // SequenceDistinct over ValidatorName is reported as duplicate names.
            if (!validators.SequenceDistinct(v => v.ValidatorName))
                ErrorHandler.handleError("There are multiple InlineValidators with the same name");

            return validators;
        }

        private List<InlineValidator> ParseInlineValidatorsForRecords(XmlElement record, IExtensionIdentifierInfo ext, RecordType recordType)
        {
            // The relative XPath reads only the Validators child of this record element, and
            // passing the record type makes For be checked against that record's properties.
            var validators = record
                .SelectElements("x:Validators/x:InlineValidator", NSMgr)
                .Select(element => ParseInlineValidator(element, ext, recordType))
                .ToList();

            // Uniqueness is checked only within this record, so two records may each define a
            // validator with the same name.
            if (!validators.SequenceDistinct(v => v.ValidatorName))
                ErrorHandler.handleError("There are multiple InlineValidators with the same name in the record type '" + recordType.Name + "'");

            return validators;
        }

        private InlineValidator ParseInlineValidator(XmlElement inlineValidatorXml, IExtensionIdentifierInfo ext, RecordType recordType = null)
        {
            // All three required attributes are read before For is checked, so a missing one is
            // reported before any property check.
            string expr = GetRequiredAttributeValue(inlineValidatorXml, "Expr");
            string name = GetRequiredAttributeValue(inlineValidatorXml, "Name");
            string errorMessage = GetRequiredAttributeValue(inlineValidatorXml, "ErrorMessage");
            string forProperty = GetOptionalAttributeValue(inlineValidatorXml, "For");

            // An absent or empty For skips the property check entirely, and the validator is built
            // with that null or empty value.
            if (!string.IsNullOrEmpty(forProperty))
            {
                if (recordType != null)
                {
                    if (!recordType.IsProperty(forProperty))
                        ErrorHandler.handleError("The InlineValidation with name '" + name + "' has an unknown property in the For attribute: '" + forProperty + "' in recordtype '" + recordType.Name + "'");
                }
                else
                {
                    if (!ext.IdentifierScope.IsProperty(forProperty))
                        ErrorHandler.handleError("The InlineValidation with name '" + name + "' has an unknown property in the For attribute: '" + forProperty + "'");
                }
            }

            return new InlineValidator(expr, name, errorMessage, forProperty);
        }

        private List<InlineValidation> ParseInlineValidations(XmlElement xml, IExtensionIdentifierInfo ext)
        {
            // Only references that name an inline validator are kept and others are skipped; the
            // Name attribute is read once in the filter and again in ParseInlineValidation, so a
            // missing Name is reported while filtering.
            return xml
                .SelectElements("x:Validations/x:Validation", NSMgr)
                .Where(x => ext.IsInlineValidator(GetRequiredAttributeValue(x, "Name")))
                .Select(ParseInlineValidation)
                .ToList();
        }

        private InlineValidation ParseInlineValidation(XmlElement inlineValidationXml)
        {
            return new InlineValidation
            {
                Name = GetRequiredAttributeValue(inlineValidationXml, "Name")
            };
        }

        /// <summary>
        /// Ensures each referenced validator exists and is referenced once; whereIsIt is appended
        /// to every message, and with references A, B, A the second A is reported as referenced
        /// twice.
        /// </summary>
        private void CheckValidations(XmlElement xml, IExtensionIdentifierInfo ext, string whereIsIt)
        {
            var validations = new List<string>();
            foreach (XmlElement validationXml in xml.SelectElements("x:Validations/x:Validation", NSMgr))
            {
                string name = GetRequiredAttributeValue(validationXml, "Name");

                if (!ext.IsValidator(name))
                    ErrorHandler.handleError("Reference to unknown validator '" + name + "' " + whereIsIt + ".");
                if (validations.Contains(name))
                    ErrorHandler.handleError("Validator '" + name + "' was referenced twice " + whereIsIt + ".");
                // The name is added even after a report, so one repeated name is reported again on
                // each later repeat.
                validations.Add(name);
            }
        }

        private bool IsValidIdentifierName(string name)
        {
            // Accepts one or more word characters that do not start with a digit, up to
            // MaxIdentifierLength: "amount2" and "_x" pass, while "2amount", "my-name" and ""
            // fail.
            return !string.IsNullOrEmpty(name)
                && name.Length <= Constants.MaxIdentifierLength
                && Regex.IsMatch(name, @"^((?!\d)\w+)$");
        }

        private void ForeachElementInXPath(XmlNode root, string xpath, Action<XmlElement> f)
        {
            XmlNodeList nodes = root.SelectNodes(xpath, NSMgr);

            foreach (XmlNode node in nodes)
            {
                // Each selected node is cast to XmlElement, so the XPath must select only
                // elements; a text or attribute node throws InvalidCastException.
                f((XmlElement)node);
            }
        }

        /// <summary>
        /// A null root and a missing node both yield defaultValue; InnerText joins the text of all
        /// descendants.
        /// </summary>
        private string GetOptionalSingleNodeInnerText(XmlNode root, string xpath, string defaultValue = "")
        {
            if (root == null)
                return defaultValue;

            var node = root.SelectSingleNode(xpath, NSMgr);
            if (node == null)
                return defaultValue;

            return node.InnerText;
        }

        private string GetSingleNodeInnerText(XmlNode root, string xpath)
        {
            // A null default tells absent apart from present-but-empty, so an element with no text
            // returns "" without any report.
            string text = GetOptionalSingleNodeInnerText(root, xpath, null);
            if (text == null)
                ErrorHandler.handleException(new ParserException(String.Format("Could not read inner text of element {0}.", xpath), GetPathTo(root)));

            return text;
        }

        private int? GetOptionalSingleNodeInnerTextInt(XmlNode root, string xpath)
        {
            // The empty-string default makes absent and empty alike yield null, so only
            // non-numeric text such as "12a" is reported.
            string text = GetOptionalSingleNodeInnerText(root, xpath);
            if (String.IsNullOrEmpty(text))
                return null;

            int intValue;

            // int.TryParse uses the current culture and allows surrounding whitespace, so " 42 "
            // gives 42; if the handler returns after a failure, intValue is 0 and 0 is returned.
            if (!int.TryParse(text, out intValue))
                ErrorHandler.handleException(new ParserException(String.Format("Could not convert '{0}' to integer.", text), xpath));

            return intValue;
        }

        private int GetSingleNodeInnerTextInt(XmlNode root, string xpath)
        {
            var result = GetOptionalSingleNodeInnerTextInt(root, xpath);

            // Absent or empty text is reported here with the path of the root element.
            if (!result.HasValue)
                ErrorHandler.handleException(new ParserException(String.Format("Could not read element {0} as integer.", xpath), GetPathTo(root)));

            return result.Value;
        }

        private bool? GetOptionalSingleNodeInnerTextBool(XmlNode root, string xpath, bool? defaultValue = null)
        {
            // Boolean.TryParse ignores case and surrounding whitespace, so "True" and " false "
            // parse; absent or empty text returns defaultValue.
            string text = GetOptionalSingleNodeInnerText(root, xpath, null);
            if (String.IsNullOrEmpty(text))
                return defaultValue;

            bool boolValue;
            if (!Boolean.TryParse(text, out boolValue))
                ErrorHandler.handleException(new ParserException(String.Format("Could not convert '{0}' to boolean.", text), xpath));

            return boolValue;
        }

        private bool GetOptionalSingleNodeInnerTextBoolWithDefaultValue(XmlNode root, string xpath, bool defaultValue = false)
        {
            // A non-null default is always passed, so absent or empty text yields defaultValue
            // instead of null.
            return GetOptionalSingleNodeInnerTextBool(root, xpath, defaultValue).Value;
        }

        private bool GetSingleNodeInnerTextBool(XmlNode root, string xpath)
        {
            // No default is passed, so an absent or empty element is reported as unreadable.
            var result = GetOptionalSingleNodeInnerTextBool(root, xpath);
            if (!result.HasValue)
                ErrorHandler.handleException(new ParserException(String.Format("Could not read element {0} as boolean.", xpath), GetPathTo(root)));

            return result.Value;
        }

        private string GetOptionalAttributeValue(XmlElement e, string name)
        {
            // Returns null for a null element or a missing attribute, but "" for an attribute that
            // is present and empty.
            if (e == null)
                return null;
            XmlAttribute attr = e.Attributes[name];
            if (attr == null)
                return null;
            return attr.Value;
        }


        public TEnum? GetOptionalEnumAttributeValue<TEnum>(XmlElement e, string name)
            where TEnum : struct
        {
            var value = GetOptionalAttributeValue(e, name);
            if (String.IsNullOrEmpty(value))
                return null;
            // Enum.TryParse is case-sensitive and also accepts numeric strings; after a reported
            // failure the returned value is still null.
            var result = value.TryParseStruct<string, TEnum>(Enum.TryParse<TEnum>);
            if (!result.HasValue)
                ErrorHandler.handleError(String.Concat("Attribute '", name, "' is not a valid enum of type '", typeof(TEnum).Name, "'."));
            return result;
        }

        private bool? GetOptionalBoolAttributeValue(XmlElement e, string name)
        {
            string value = GetOptionalAttributeValue(e, name);
            if (String.IsNullOrEmpty(value))
                return null;
            // Absent or empty attributes give null without a report; any other text
            // Boolean.TryParse rejects is reported and null is returned.
            var result = value.TryParseStruct<string, bool>(Boolean.TryParse);
            if (!result.HasValue)
                ErrorHandler.handleError("Attribute '" + name + "' is not a valid boolean.");
            return result;
        }

        private int? GetOptionalIntAttributeValue(XmlElement e, string name)
        {
            string value = GetOptionalAttributeValue(e, name);
            if (String.IsNullOrEmpty(value))
                return null;
            int result;
            // Parsing uses the current culture; on failure the report carries the element's path
            // and the method returns null.
            if (!Int32.TryParse(value, out result))
            {
                ErrorHandler.handleException(new ParserException(string.Format("Attribute is not a valid integer '{0}'.", name), GetPathTo(e)));
                return null;
            }
            return result;
        }

        private double? GetOptionalDoubleAttributeValue(XmlElement e, string name)
        {
            string value = GetOptionalAttributeValue(e, name); 
            if (String.IsNullOrEmpty(value))
                return null;
            double result;
            // NumberStyles.Any with the invariant culture allows thousands separators, exponents
            // and parentheses, so "1,234.5" gives 1234.5, "1.5e3" gives 1500 and "(5)" gives -5.
            if (!Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                ErrorHandler.handleException(new ParserException(string.Format("Attribute is not a valid double '{0}'.", name), GetPathTo(e)));
                return null;
            }
            return result;
        }

        private decimal? GetOptionalDecimalAttributeValue(XmlElement e, string name)
        {
            string value = GetOptionalAttributeValue(e, name);
            if (String.IsNullOrEmpty(value))
                return null;
            decimal result;
            // Uses the same rules as the double parser, so "1,234.5" gives 1234.5m regardless of
            // the machine's culture.
            if (!Decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                ErrorHandler.handleException(new ParserException(string.Format("Attribute is not a valid decimal '{0}'.", name), GetPathTo(e)));
                return null;
            }
            return result;
        }


        private string GetRequiredAttributeValue(XmlElement e, string name)
        {
            // A missing attribute and an empty one raise the same missing-attribute exception; a
            // whitespace-only value still passes.
            if (e == null || e.Attributes[name] == null)
                ErrorHandler.handleException(CreateMissingAttributeException(e, name));
            string value = e.Attributes[name].Value;
            if (String.IsNullOrEmpty(value))
                ErrorHandler.handleException(CreateMissingAttributeException(e, name));
            return value;
        }

        private int GetRequiredIntAttributeValue(XmlElement e, string name)
        {
            if (e == null || e.Attributes[name] == null)
                ErrorHandler.handleException(CreateMissingAttributeException(e, name));
            string value = e.Attributes[name].Value;
            int result;
            // An empty value fails TryParse and is reported as an invalid integer rather than as
            // missing; after a reported failure, result is 0.
            if (!Int32.TryParse(value, out result))
                ErrorHandler.handleException(new ParserException(string.Format("Attribute is not a valid integer '{0}'.", name), GetPathTo(e)));
            return result;
        }

        /// <summary>
        /// Lets a property be given either as element text or as an attribute, but not both:
        /// Text="Hi" and &lt;Label&gt;Hi&lt;/Label&gt; both give "Hi".
        /// </summary>
        private string GetInnerTextOrAttribute(XmlElement e, string attributeName, string propertyName, bool attribute_required = false)
        {
            var innerText = e.InnerText;
            // Whitespace-only text counts as absent, but text that counts is returned as is,
            // without trimming.
            bool hasInnerText = !string.IsNullOrWhiteSpace(innerText);

            string textAttribute;

            // The attribute is required only when there is no inner text; when neither is given
            // and it is not required, the result is null.
            if (attribute_required && !hasInnerText)
            {
                textAttribute = GetRequiredAttributeValue(e, attributeName);
            }
            else
            {
                textAttribute = GetOptionalAttributeValue(e, attributeName);
            }

            if (hasInnerText && textAttribute != null)
                ErrorHandler.handleError("It is not allowed to have both inner text and attribute '" + attributeName + "' in element '" + e.Name + "' for property '" + propertyName + "'.");

            if (hasInnerText)
                return innerText;
            else
                return textAttribute;
        }

        private Exception CreateMissingAttributeException(XmlElement e, string name)
        {
            // GetPathTo adds the attribute's value when it exists, so an empty attribute still
            // shows where it sits.
            return new ParserException(string.Format("Missing or empty attribute '{0}'.", name), GetPathTo(e, name));
        }

        private Boolean GetBooleanValue(string text, bool defaultValue = false)
        {
            if (String.IsNullOrEmpty(text))
                return defaultValue;

            // Only exact lowercase "true" and "false" are accepted, unlike the Boolean.TryParse
            // helpers: "True" is reported and defaultValue is returned.
            if (text == "true")
                return true;
            if (text == "false")
                return false;

            ErrorHandler.handleError("The string '" + text + "' could not be parsed as a boolean. Is should either be 'true' or 'false'.");
            return defaultValue;
        }

        private string GetOptionalAttributeValueOrSingleNodeInnerText(XmlElement e, string name, string defaultValue = "")
        {
            // An attribute wins over a child element of the same name, and an empty attribute is
            // not null, so it still wins over the element.
            return GetOptionalAttributeValue(e, name) ?? GetOptionalSingleNodeInnerText(e, "x:" + name, defaultValue);
        }

        /// <summary>
        /// Resolves the ReadOnly setting: the element's own ReadOnly attribute overrides
        /// parentReadOnlyExpr, which is returned unchanged when the attribute is absent or empty.
        /// </summary>
        private string GetReadOnlyValue(XmlElement innerContent, SubmissionExtension ext, Property parentProperty, string parentReadOnlyExpr)
        {
            string innerReadOnlyExpr = GetOptionalAttributeValue(innerContent, "ReadOnly");

            if (!String.IsNullOrEmpty(innerReadOnlyExpr))
            {
                // List properties get the raw expression; every other property gets it wrapped in
                // a bool-typed action whose PropertyName becomes the name of an automatic
                // variable.
                if (parentProperty is ListProperty)
                    return innerReadOnlyExpr;
                else
                {
                    var action = new AnonymousSetValueAction(ext, innerReadOnlyExpr, ExpressionType.BoolType, null, null, "ReadOnly", innerContent.Name);
                    var name = action.PropertyName;

                    // The variable is declared only once per name, so deriving the same name again
                    // reuses the existing declaration.
                    if (!ext.IdentifierScope.IsVariable(name))
                    {
                        var variable = new F2ExtensionGenerator.Base.Specification.Variables.Variable(name, "Auto", ExpressionType.BoolType, "bool", null)
                        {
                            Action = action
                        };

                        ext.IdentifierScope.DeclareVariable(variable);
                    }
                    return name;
                }
            }
            else
                return parentReadOnlyExpr;
        }

        /// <summary>
        /// Builds a readable location by walking parent nodes up to the top, placing each element
        /// name in front with a slash.
        /// </summary>
        private string GetPathTo(XmlNode n, string attributeName = null)
        {
            if (n == null)
                return "<unknown>";

            XmlNode start = n;
            string path = "";
            do
            {
                if (n is XmlElement)
                    path = n.Name + (path.Length > 0 ? "/" + path : "");
                else
                    path = n.Value + "/" + path;
                n = n.ParentNode;
            } while (n != null);

            // With an attribute name whose attribute exists, the path gains a suffix such as
            // "[@Name=abc]".
            if (attributeName != null)
            {
                XmlAttribute attr = start.Attributes[attributeName];
                if (attr != null)
                    path = path + "[@" + attributeName + "=" + attr.Value + "]";
            }

            return path;
        }

        #endregion

        /// <summary>
        /// Pairs an imported document with its name and the list of names seen along the import
        /// chain.
        /// </summary>
        private class Using
        {
            public Using(String name, XmlDocument xmlDocument, List<String> usings)
            {
                this.Name = name;
                this.Content = xmlDocument;
                this.UsingsInUsings = usings;
                // The list passed in is stored and appended to, not copied, so the caller's list
                // also gains this name.
                this.UsingsInUsings.Add(name);
            }

            public XmlDocument Content { get; private set; }
            public string Name { get; private set; }
            public List<string> UsingsInUsings { get; private set; }
        }

        /// <summary>
        /// Lists the type keywords recognised for the built-in base types.
        /// </summary>
        internal static class BaseTypeNames
        {
            public const string Bool = "bool";
            public const string Integer = "int";
            public const string Double = "double";
            public const string Decimal = "decimal";
            public const string Date = "date";
            public const string String = "string";
            public const string Text = "text";
            public const string EMail = "email";
            public const string PhoneNumber = "phonenumber";
            public const string Document = "document";
            public const string Set = "set";
            public const string TimeSpan = "timespan";
        }

        #region Optimization

        private bool GenerateLastPageCanModifyProductExpression(IExtensionIdentifierInfo ext, IEnumerable<string> lastPagePropertyNames, IEnumerable<Product> products)
        {
            var visitor = new CanLastPageModifyOrderValidator(ext, lastPagePropertyNames);
            // Returns true as soon as any product's action expression, reduced by the visitor over
            // the last-page property names, yields true; an empty product list gives false.
            return products.Any(p => ExpressionIterator.Reduce<bool>(p.Action.Expression, visitor));
        }
        #endregion

    }
}
