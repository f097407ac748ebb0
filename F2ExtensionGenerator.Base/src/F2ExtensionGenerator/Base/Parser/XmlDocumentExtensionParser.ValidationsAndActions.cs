/*
 * Turns XML elements that describe set and document properties into specification objects,
 * together with their validations and actions. ParseSetProperty and ParseDocumentProperty read the
 * element's attributes. Each then passes the same element to CreateValidationsFromElement and
 * CreateActionsFromElement, and both of those walk its child elements by name. Validation parsing
 * can produce extra actions (from date ranges) through an out list, and the caller adds these to
 * the finished property. Problems are reported through ErrorHandler, and the statements after each
 * report still run if the report returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using PrivaVia.F2.SelfService.Common.DataTypes;
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.DisplayTypes;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Types;
using F2ExtensionGenerator.Base.Specification.Validations;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.SelfService.Common;
using Action = F2ExtensionGenerator.Base.Specification.Actions.Action;

using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;

using EnumerationType = F2ExtensionGenerator.Base.Specification.Types.EnumerationType;
using SetType = F2ExtensionGenerator.Base.Specification.Types.SetType;
namespace F2ExtensionGenerator.Base.Parser
{
    public partial class XmlDocumentExtensionParser: ExtensionParser, IExtensionParser
    {
        #region SetType Parsing

        /// <summary>
        /// Builds a SetProperty whose element enumeration comes from one of two places. With
        /// hasSetTypeReference, the Type attribute names an existing set type and its enumeration
        /// is reused. Otherwise the Elements attribute names an enumeration directly.
        /// </summary>
        private SetProperty ParseSetProperty(XmlElement setElement, SubmissionExtension ext,
            bool hasSetTypeReference, string recordName)
        {
            string setName = GetRequiredAttributeValue(setElement, "Name");
            // DefaultValue takes precedence, and Default is read only when DefaultValue is absent.
            // For example, an element with only Default="A" gets the default "A".
            string defaultValue = GetOptionalAttributeValue(setElement, "DefaultValue") ??
                                  GetOptionalAttributeValue(setElement, "Default");

            EnumerationType enumerationType = null;
            if (hasSetTypeReference)
            {
                // The set type's Enumeration is cast to EnumerationType, so the referenced set
                // type must wrap one.
                string setTypeReference = GetRequiredAttributeValue(setElement, "Type");
                enumerationType = (EnumerationType) ext.IdentifierScope.GetSetType(setTypeReference).Enumeration;
            }
            else
            {
                string enumerationTypeReference = GetRequiredAttributeValue(setElement, "Elements");
                // The existence check only reports the problem; GetEnumerationType is still called
                // afterwards if reporting returns.
                if (!ext.IdentifierScope.IsEnumerationType(enumerationTypeReference))
                    ErrorHandler.handleError("Property '" + setName +
                                             "' of type 'set' could not be parsed because referenced enumeration type '" +
                                             enumerationTypeReference + "' does not exist.");
                enumerationType = (EnumerationType)ext.IdentifierScope.GetEnumerationType(enumerationTypeReference);
            }

            // A new SetType is always created here, even when an existing set type was referenced,
            // and only the enumeration is shared. For example, the name "Colors" gives the type
            // "Colors_set".
            SetType setType = new SetType(setName + "_set", enumerationType);

            // A missing HasValueWhenHidden attribute means false. The value is read once because
            // it sets the property flag and is also passed as isModifyingAction when the actions
            // are built.
            bool hasValueWhenHidden = GetOptionalBoolAttributeValue(setElement, "HasValueWhenHidden").GetValueOrDefault();

            // Initializer members run in textual order, so Validations is built before Actions.
            // The out variable actionsToAdd declared inside the initializer can still be used
            // after it. Sets pass defaultRequired false, so they are required only when a Required
            // child says so.
            SetProperty setProperty = new SetProperty(ext, setName, GetRequiredAttributeValue(setElement, "Title"),
                defaultValue, setType, recordName, false)
            {
                Description = GetOptionalAttributeValueOrSingleNodeInnerText(setElement, "Description", ""),
                ToolTip = GetOptionalAttributeValueOrSingleNodeInnerText(setElement, "HelpText", ""),
                Validations =
                    CreateValidationsFromElement(ext, setType, setElement, false, setName, recordName, out var actionsToAdd),
                HasValueWhenHidden = hasValueWhenHidden,
                AllowExternalDefaultValue = GetOptionalBoolAttributeValue(setElement, "AllowExternalDefaultValue").GetValueOrDefault(),
                Actions = CreateActionsFromElement(setName, setElement, ext, hasValueWhenHidden, false, recordName),
            };
            // Actions produced during validation parsing are appended after Actions has been
            // assigned, through the IActionItem interface.
            foreach (Action action in actionsToAdd)
                ((IActionItem)setProperty).AddAction(action);

            // Returns the property with its validations, its own actions and any actions that came
            // from validation parsing.
            return setProperty;
        }

        #endregion SetType Parsing

        /// <summary>
        /// Builds a DocumentProperty. The optional MultipleFiles child controls how many files may
        /// be attached and the related info text.
        /// </summary>
        private DocumentProperty ParseDocumentProperty(XmlElement documentElement, SubmissionExtension ext,
            string recordName)
        {
            string documentName = GetRequiredAttributeValue(documentElement, "Name");
            // Without a MultipleFiles child, a document accepts one file, shows its info and has
            // no info text.
            int maxFiles = 1;
            bool hideInfo = false;
            string infoText = null;
            // Only the first direct child element whose name is exactly "MultipleFiles" is used.
            var multipleFiles = documentElement.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(xmlElement => xmlElement.Name == "MultipleFiles");
            if (multipleFiles != null)
            {
                // A missing Max attribute gives null, and null <= 0 is false, so an absent Max is
                // not an error.
                var max = GetOptionalIntAttributeValue(multipleFiles, "Max");
                if (max <= 0) {
                    ErrorHandler.handleException(new ParserException("Invalid 'Max' attribute value in MultipleFiles element for document property.", GetPathTo(documentElement, "Name")));
                }
                // An absent Max becomes -1. For example, Max="3" gives 3 and no Max gives -1.
                // Max="0" is reported, and if reporting returns, 0 is stored.
                maxFiles = max ?? -1;
                infoText = GetOptionalAttributeValue(multipleFiles, "InfoText");
                hideInfo = GetOptionalBoolAttributeValue(multipleFiles, "HideInfo").GetValueOrDefault();
            }
            bool hasValueWhenHidden = GetOptionalBoolAttributeValue(documentElement, "HasValueWhenHidden").GetValueOrDefault();

            // Documents pass defaultRequired true, so they get a required validation unless a
            // Required child evaluates to the constant false. Validations are checked against a
            // new DocumentType, which enables the FileExtensions and MaxUploadSize branches.
            DocumentProperty docProperty = new DocumentProperty(ext, documentName,
                GetRequiredAttributeValue(documentElement, "Title"), recordName)
            {
                Description = GetOptionalAttributeValueOrSingleNodeInnerText(documentElement, "Description", ""),
                ToolTip = GetOptionalAttributeValueOrSingleNodeInnerText(documentElement, "HelpText", ""),
                Validations =
                    CreateValidationsFromElement(ext, new DocumentType(), documentElement, true, documentName,
                        recordName,
                        out var actionsToAdd),
                Actions = CreateActionsFromElement(documentName, documentElement, ext, hasValueWhenHidden, false,
                    recordName),
                HasValueWhenHidden = hasValueWhenHidden,
                MultipleFilesMax = maxFiles,
                MultipleFilesInfoText = infoText,
                MultipleFilesHideInfo = hideInfo,
            };
            // Any actions that came from validation parsing are appended the same way as for set
            // properties.
            foreach (Action action in actionsToAdd)
                ((IActionItem)docProperty).AddAction(action);
            return docProperty;
        }

        /// <summary>
        /// Reads the optional DisplayType attribute and falls back to defaultTypeName when it is
        /// missing.
        /// </summary>
        private DisplayType CreateDisplayTypeFromAttribute(XmlElement propertyElement, String defaultTypeName,
            string propertyName)
        {
            return CreateDisplayTypeFromString(GetOptionalAttributeValue(propertyElement, "DisplayType"), defaultTypeName,
                propertyElement, propertyName);
        }

        private DisplayType CreateDisplayTypeFromString(String typeName, String defaultTypeName,
            XmlElement propertyElement, string propertyName)
        {
            // A null or empty name is replaced by the caller's default before matching, and the
            // match is case-sensitive.
            if (string.IsNullOrEmpty(typeName)) typeName = defaultTypeName;

            switch (typeName)
            {
                // Text and Layout both map to the basic display type.
                case "Text":
                case "Layout":
                    return new BasicDisplayType();
                case "MultilineText":
                    return new MultilineTextDisplayType();
                case "RadioButtonList":
                    // Radio button lists also read the Orientation attribute from the same
                    // property element.
                    return new RadioButtonDisplayType(ParseOrientationTypeFromAttribute(propertyElement));
                case "DropDownList":
                    return new DropDownListDisplayType();
                case "DatePicker":
                    return new DatePickerDisplayType();
                case "AutoComplete":
                    return new AutoCompleteDisplayType();
                case "Checkbox":
                    return new CheckboxDisplayType();
                // An unknown name is reported, and the basic display type is returned so that
                // parsing can continue if reporting returns.
                default:
                    ErrorHandler.handleError("Unknown DisplayType '"
                                                    + typeName + "' in property '" + propertyName + "'");

                    return new BasicDisplayType();
            }
        }

        private OrientationType ParseOrientationTypeFromAttribute(XmlElement propertyElement)
        {
            return ParseOrientationTypeFromString(GetOptionalAttributeValue(propertyElement, "Orientation"));
        }

        private OrientationType ParseOrientationTypeFromString(String orientationName)
        {
            // A missing or empty Orientation gives the enum's default value.
            if (string.IsNullOrEmpty(orientationName)) return default(OrientationType);

            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a member. That exception is not routed through ErrorHandler.
            return (OrientationType) Enum.Parse(typeof(OrientationType), orientationName);
        }

        /// <summary>
        /// Walks the property element's children and turns StringLength, Regex, Range,
        /// FileExtensions and MaxUploadSize elements into validations, ignoring any other names.
        /// Afterwards it adds the default string-length and file-extension validations and finally
        /// the required rule. Actions created by date ranges are returned through actionsToAdd.
        /// </summary>
        private ValidationList CreateValidationsFromElement(SubmissionExtension ext, ExpressionType type,
            XmlElement propertyElement, bool defaultRequired, string propertyName, string recordName,
            out List<Action> actionsToAdd)
        {
            ValidationList validations = new ValidationList();
            // A local list is needed because an out parameter cannot be captured by the lambda
            // below; it is copied to actionsToAdd at the end.
            var actionsToAddLocal = new List<Action>();
            // Starts from the caller's default, and each Required child overrides it, so the last
            // Required element wins.
            bool addRequired = defaultRequired;

            ForeachElementInXPath(propertyElement, "*", validationElement =>
            {
                if (validationElement.Name == "Required")
                {
                    // The expression comes from the inner text or the Expr attribute and is
                    // converted with the self-service converter settings.
                    Expr requiredExpr = ExpressionParser.ParseAndConvert(
                        GetInnerTextOrAttribute(validationElement, "Expr", propertyName, true),
                        PrivaVia.F2.SelfService.Common.SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings);

                    // Only a constant false turns the requirement off. A constant true, or an
                    // expression with no constant value (for example "Age > 18"), sets addRequired
                    // to true. Non-constant expressions are also turned into a SetRequiredAction
                    // in CreateActionsFromElement.
                    bool? requiredValue = requiredExpr.GetConstantValueForPredicate();
                    if (requiredValue == false)
                        addRequired = false;
                    else
                        addRequired = true;
                }
                else if (validationElement.Name == "StringLength")
                {
                    if (!StringLengthValidation.AllowedForBaseType(type))
                        ErrorHandler.handleException(new ParserException(
                            string.Format("Cannot apply StringLength validation to '{0}' property.", type),
                            GetPathTo(propertyElement, "Name")));

                    // Missing bounds default to 0 and 5000. For example, Min="10" alone gives the
                    // range 10 to 5000, and the default 5000 is also checked against the
                    // configured maximum below.
                    int minLength = GetOptionalIntAttributeValue(validationElement, "Min") ?? 0;
                    int maxLength = GetOptionalIntAttributeValue(validationElement, "Max") ?? 5000;

                    if (minLength < 0)
                        ErrorHandler.handleException(new ParserException(
                            "Invalid range validation for property '" + propertyName +
                            "': Min needs to be atleast 0.",
                            GetPathTo(propertyElement, "Name")));
                    if (maxLength > CommonAppSettings.MaxPropertyValueLength)
                        ErrorHandler.handleException(new ParserException(
                            "Invalid range validation for property '" + propertyName + "': Max needs to be less than or equal to " + CommonAppSettings.MaxPropertyValueLength + ".",
                            GetPathTo(propertyElement, "Name")));

                    // For example, Min="10" with Max="5" is reported, because the minimum would
                    // exceed the maximum.
                    if (minLength > maxLength)
                        ErrorHandler.handleException(new ParserException(
                            "Invalid range validation for property '" + propertyName + "': Max (value: " + maxLength +
                            ") needs to be bigger than or equal to Min (value: " + minLength + ").",
                            GetPathTo(propertyElement, "Name")));

                    validations.Add(new StringLengthValidation()
                    {
                        MinLength = minLength,
                        MaxLength = maxLength,
                    });
                }
                else if (validationElement.Name == "Regex")
                {
                    // Pattern and Message are both required. The pattern is stored as a string and
                    // is not compiled here.
                    if (!RegularExpressionValidation.AllowedForBaseType(type))
                        ErrorHandler.handleException(new ParserException(
                            string.Format("Cannot apply Regex validation to '{0}' property.", type),
                            GetPathTo(propertyElement, "Name")));

                    string pattern = GetRequiredAttributeValue(validationElement, "Pattern");
                    string message = GetRequiredAttributeValue(validationElement, "Message");

                    validations.Add(new RegularExpressionValidation()
                    {
                        Pattern = pattern,
                        Message = message
                    });
                }
                else if (validationElement.Name == "Range")
                {
                    // Bounds are read as boxed values whose type depends on the base type: decimal
                    // for Decimal, the raw string for Date, and double for every other type,
                    // integers included.
                    if (!RangeValidation.AllowedForBaseType(type))
                        ErrorHandler.handleException(new ParserException(
                            string.Format("Cannot apply Range validation to '{0}' property.", type),
                            GetPathTo(propertyElement, "Name")));

                    object min, max;
                    if (type.BaseType == ExpressionType.TypeId.Decimal)
                    {
                        min = GetOptionalDecimalAttributeValue(validationElement, "Min");
                        max = GetOptionalDecimalAttributeValue(validationElement, "Max");
                    }
                    else if (type.BaseType == ExpressionType.TypeId.Date)
                    {
                        min = GetOptionalAttributeValue(validationElement, "Min");
                        max = GetOptionalAttributeValue(validationElement, "Max");
                    }
                    else
                    {
                        min = GetOptionalDoubleAttributeValue(validationElement, "Min");
                        max = GetOptionalDoubleAttributeValue(validationElement, "Max");
                    }

                    // If neither Min nor Max is present, no range validation is added for this
                    // element.
                    if (min != null || max != null)
                    {
                        RangeValidation rangeValidation;
                        switch (type.BaseType)
                        {
                            // Casting the boxed value to double? unboxes a stored double and turns
                            // an absent bound into null.
                            case ExpressionType.TypeId.Integer:
                                rangeValidation = new IntegerRangeValidation()
                                {
                                    MinValue = (double?)min,
                                    MaxValue = (double?)max,
                                };
                                break;
                            case ExpressionType.TypeId.Double:
                                rangeValidation = new DoubleRangeValidation()
                                {
                                    MinValue = (double?)min,
                                    MaxValue = (double?)max,
                                };
                                break;
                            case ExpressionType.TypeId.List:
                                rangeValidation = new ListRangeValidation()
                                {
                                    MinValue = (double?)min,
                                    MaxValue = (double?)max,
                                };
                                break;
                            case ExpressionType.TypeId.Decimal:
                                rangeValidation = new DecimalRangeValidation()
                                {
                                    MinValue = (decimal?)min,
                                    MaxValue = (decimal?)max,
                                };
                                break;
                            case ExpressionType.TypeId.Date:
                                // Date bounds are passed as strings together with the extension
                                // and names. The validation may expose MinAction and MaxAction,
                                // which are collected so that the caller can attach them to the
                                // property.
                                rangeValidation = new DateRangeValidation((string)min, (string)max, ext, propertyName,
                                    recordName);
                                if (((DateRangeValidation)rangeValidation).MinAction != null)
                                    actionsToAddLocal.Add(((DateRangeValidation)rangeValidation).MinAction);
                                if (((DateRangeValidation)rangeValidation).MaxAction != null)
                                    actionsToAddLocal.Add(((DateRangeValidation)rangeValidation).MaxAction);
                                break;
                            case ExpressionType.TypeId.Set:
                                rangeValidation = new SetRangeValidation()
                                {
                                    MinValue = (double?)min,
                                    MaxValue = (double?)max,
                                };
                                break;
                            // Base types without a case here throw NotSupportedException directly
                            // instead of reporting through ErrorHandler.
                            default:
                                throw new NotSupportedException(
                                    string.Format("Range validation is not supported for '{0}' property.", type));
                        }

                        // The bound checks and the ordering check each report separately, so one
                        // element can produce up to three reports before it is added.
                        if (!rangeValidation.CheckMin())
                            ErrorHandler.handleException(new ParserException(
                                string.Format("Invalid 'Min' attribute value in Range element for '{0}' property.",
                                    type),
                                GetPathTo(propertyElement, "Name")));

                        if (!rangeValidation.CheckMax())
                            ErrorHandler.handleException(new ParserException(
                                string.Format("Invalid 'Max' attribute value in Range element for '{0}' property.",
                                    type),
                                GetPathTo(propertyElement, "Name")));

                        if (!rangeValidation.isValidRange())
                            ErrorHandler.handleException(new ParserException(
                                string.Format("'Min' attribute cannot be higher than 'Max' attribute in Range element for '{0}' property.",
                                    type),
                                GetPathTo(propertyElement, "Name")));

                        validations.Add(rangeValidation);
                    }
                }
                else if (validationElement.Name == "FileExtensions")
                {
                    // File extension rules apply only to document properties.
                    if (type.BaseType != ExpressionType.TypeId.Document)
                        ErrorHandler.handleException(new ParserException(
                            string.Format("Cannot apply FileExtensions validation to '{0}' property.", type),
                            GetPathTo(propertyElement, "Name")));

                    // The configured list of allowed extensions is comma-separated.
                    string validExtentions = CommonAppSettings.ValidFileExtensions;

                    string valid = GetOptionalAttributeValue(validationElement, "Valid");

                    // An empty or absent Valid attribute adds nothing here. The configured default
                    // list is then added after the loop, because no FileExtensionsValidation
                    // exists yet.
                    if (!string.IsNullOrEmpty(valid))
                    {
                        // Both lists are lowercased and trimmed before they are compared. For
                        // example, with the allowed list "pdf, docx", Valid="PDF, exe" reports
                        // only "exe", and Except yields each missing entry once.
                        var validExtensionsList = validExtentions.ToLower().Split(',').Select(s => s.Trim()).ToList();
                        var returnedExtensionsList = valid.ToLower().Split(',').Select(s => s.Trim()).ToList();
                        var missingExtensions = returnedExtensionsList.Except(validExtensionsList).ToList();
                        if (missingExtensions.Count > 0)
                            ErrorHandler.handleException(new ParserException(
                                $"Invalid file {(missingExtensions.Count > 1 ? "extensions" : "extention")} defined for '{type}' property: '{string.Join(", ", missingExtensions)}'.",
                                GetPathTo(propertyElement, "Name")));

                        // Grouping and skipping the first entry of each group leaves only the
                        // repeats. For example, "pdf,PDF,pdf" becomes three "pdf" entries and
                        // reports "pdf, pdf".
                        var duplicateExtensions = returnedExtensionsList.GroupBy(x => x).SelectMany(grp => grp.Skip(1))
                            .ToList();
                        if (duplicateExtensions.Count > 0)
                            ErrorHandler.handleException(new ParserException(
                                $"'Valid' attribute in FileExtensions element for '{type}' property has duplicate file extensions: '{string.Join(", ", duplicateExtensions)}'",
                                GetPathTo(propertyElement, "Name")));

                        var infoText = GetOptionalAttributeValue(validationElement, "InfoText");
                        var hideInfo = GetOptionalBoolAttributeValue(validationElement, "HideInfo");

                        // The stored list is normalized and joined with ", ", and HideInfo
                        // defaults to false when the attribute is absent.
                        var fileExtensionsValidation = new FileExtensionsValidation()
                        {
                            Valid = string.Join(", ", returnedExtensionsList),
                            InfoText = infoText,
                            HideInfo = hideInfo ?? false
                        };

                        validations.Add(fileExtensionsValidation);
                    }
                }
                else if (validationElement.Name == "MaxUploadSize")
                {
                    if (type.BaseType != ExpressionType.TypeId.Document)
                        ErrorHandler.handleException(new ParserException(
                            string.Format("Cannot apply MaxUploadSize validation to '{0}' property.", type),
                            GetPathTo(propertyElement, "Name")));

                    // Max is required and must be at least 1. Zero or a negative value is
                    // reported.
                    int max = GetRequiredIntAttributeValue(validationElement, "Max");
                    if (max < 1)
                        ErrorHandler.handleException(new ParserException(
                            string.Format(
                                "Invalid 'Max' attribte value in MaxUploadSize element for '{0}' property. Value must be greater than 0.",
                                type),
                            GetPathTo(propertyElement, "Name")));

                    var infoText = GetOptionalAttributeValue(validationElement, "InfoText");
                    var hideInfo = GetOptionalBoolAttributeValue(validationElement, "HideInfo");

                    var maxUploadSizeValidation = new MaxUploadSizeValidation()
                    {
                        Max = max,
                        InfoText = infoText,
                        HideInfo = hideInfo ?? false,
                    };

                    validations.Add(maxUploadSizeValidation);
                }
            });

            // Runs after the loop, so an explicit StringLength element prevents this default.
            // Otherwise the type gets a maximum of 5000, with the minimum left at its initial
            // value.
            if (StringLengthValidation.AllowedForBaseType(type) &&
                !validations.OfType<StringLengthValidation>().Any())
            {
                validations.Add(new StringLengthValidation()
                {
                    MaxLength = 5000
                });
            }

            // A document without its own FileExtensions validation gets the configured list,
            // marked IsDefault. Nothing is added when that setting is empty.
            if (type.BaseType == ExpressionType.TypeId.Document && !validations.OfType<FileExtensionsValidation>().Any())
            {
                string fileExtensions = CommonAppSettings.ValidFileExtensions;
                if (!string.IsNullOrEmpty(fileExtensions))
                {
                    validations.Add(new FileExtensionsValidation()
                    {
                        Valid = fileExtensions,
                        IsDefault = true
                    });
                }
            }

            // Lists express "required" as a minimum item count of 1. An existing list range with
            // no minimum or a minimum below 1 is raised to 1, and a minimum of 3 is kept. A list
            // without a range gets a new one with minimum 1. Every other type gets a
            // RequiredValidation.
            if (addRequired)
            {
                if (type.BaseType == ExpressionType.TypeId.List)
                {
                    var rangeValidation = validations.OfType<ListRangeValidation>().FirstOrDefault();
                    if (rangeValidation != null && (rangeValidation.MinValue == null || rangeValidation.MinValue < 1))
                        rangeValidation.MinValue = 1;
                    else if (rangeValidation == null)
                        validations.Add(new ListRangeValidation() { MinValue = 1 });
                }
                else
                {
                    validations.Add(new RequiredValidation());
                }
            }

            // Publishes the collected date-range actions through the out parameter now that the
            // lambda has finished.
            actionsToAdd = actionsToAddLocal;
            return validations;
        }

        /// <summary>
        /// Turns a Visible attribute on the property element into a SetVisibleAction, or returns
        /// null when the attribute is absent. A non-null parentProperty is cast to ListProperty,
        /// and its record type name becomes the record name.
        /// </summary>
        private SetVisibleAction CreateSetVisibleActionFromVisibleAttribute(string propertyName,
            XmlElement propertyElement, SubmissionExtension ext, Property parentProperty, bool isModifyingAction = false)
        {
            string visExpr = GetOptionalAttributeValue(propertyElement, "Visible");

            if (visExpr != null)
                return new SetVisibleAction(ext, propertyName, visExpr,
                    parentProperty != null ? ((ListProperty) parentProperty).MyRecordType.Name : null,
                    isModifyingAction);
            else
                return null;
        }

        /// <summary>
        /// Maps Visible, ItemVisible, Value and Required children to actions in document order and
        /// ignores all other names. It walks the same children as CreateValidationsFromElement, so
        /// a Required element is seen by both methods.
        /// </summary>
        private ActionList CreateActionsFromElement(string propertyName, XmlElement propertyElement,
            SubmissionExtension ext, bool isModifyingAction,
            bool isListProperty = false, string recordName = null)
        {
            ActionList actions = new ActionList();

            ForeachElementInXPath(propertyElement, "*", actionElement =>
            {
                if (actionElement.Name == "Visible")
                {
                    // The expression comes from the inner text or from the Expr attribute.
                    string visibleExpr = GetInnerTextOrAttribute(actionElement, "Expr", propertyName, true);
                    SetVisibleAction visibleAction = new SetVisibleAction(ext, propertyName, visibleExpr, recordName,
                        isModifyingAction);
                    actions.Add(visibleAction);
                }
                else if (actionElement.Name == "ItemVisible")
                {
                    CreateItemVisibleActions(actionElement, propertyName, ext, recordName, actions);
                }
                else if (actionElement.Name == "Value")
                {
                    string valueExpr = GetInnerTextOrAttribute(actionElement, "Expr", propertyName, true);
                    // The modifier must contain the {expr} placeholder. A missing ValueOnError
                    // becomes the empty string, and a missing SetOnLoad means false.
                    string modifier = GetOptionalAttributeValue(actionElement, "Modifier");
                    CheckModifier(modifier, propertyName, propertyElement);
                    string valueOnError = GetOptionalAttributeValue(actionElement, "ValueOnError");
                    bool setOnLoad = GetOptionalBoolAttributeValue(actionElement, "SetOnLoad").GetValueOrDefault();
                    string condition = GetOptionalAttributeValue(actionElement, "Condition");

                    SetValueAction valueAction = new SetValueAction(ext, propertyName, valueExpr, modifier,
                         valueOnError ?? "", recordName, setOnLoad, condition);
                    actions.Add(valueAction);
                }
                else if (actionElement.Name == "Required")
                {
                    // The literal strings "true" and "false" are already handled as constants
                    // during validation parsing, so they produce no action. The match is exact, so
                    // "True" would still create an action.
                    string requiredExpr = GetInnerTextOrAttribute(actionElement, "Expr", propertyName, true);

                    // A StringLength child with Min above 0 also suppresses the action. An absent
                    // Min is null, and null > 0 is false.
                    bool stringLengthMinIsSet = false;
                    ForeachElementInXPath(propertyElement, "x:StringLength", stringLengthElement => {
                        var min = GetOptionalIntAttributeValue(stringLengthElement, "Min");
                        if (min > 0)
                            stringLengthMinIsSet = true;
                    });

                    if (requiredExpr != "false" && requiredExpr != "true" && !stringLengthMinIsSet)
                    {
                        // Lists accept only literal Required values. A full expression is
                        // reported, and the action is still added if reporting returns.
                        if (isListProperty)
                            ErrorHandler.handleError(
                                "The expression of Required in the list '" + propertyName + "' can only be true or false. Full expressions for lists are currently not supported.");

                        SetRequiredAction requiredAction =
                            new SetRequiredAction(ext, propertyName, requiredExpr, recordName);
                        actions.Add(requiredAction);
                    }
                }
            });
            return actions;
        }

        /// <summary>
        /// Each Item child gets a SetItemVisibleAction for its Values, and each Default child gets
        /// one with null values. Every one of these actions is added to actions and also collected
        /// in itemActions. A final SetItemsCombinedVisibleAction receives the collected item
        /// actions and the All action.
        /// </summary>
        private void CreateItemVisibleActions(XmlElement actionElement, string propertyName, SubmissionExtension ext,
            string recordName, ActionList actions)
        {
            List<SetItemVisibleAction> itemActions = new List<SetItemVisibleAction>();

            ForeachElementInXPath(actionElement, "x:Item", itemElement =>
            {
                string values = GetRequiredAttributeValue(itemElement, "Values");
                string visibleExpr = GetInnerTextOrAttribute(itemElement, "Expr", propertyName, true);
                SetItemVisibleAction itemAction =
                    new SetItemVisibleAction(ext, propertyName, values, visibleExpr, recordName);
                actions.Add(itemAction);
                itemActions.Add(itemAction);
            });

            ForeachElementInXPath(actionElement, "x:Default", itemElement =>
            {
                string visibleExpr = GetInnerTextOrAttribute(itemElement, "Expr", propertyName, true);
                SetItemVisibleAction itemAction =
                    new SetItemVisibleAction(ext, propertyName, null, visibleExpr, recordName);
                actions.Add(itemAction);
                itemActions.Add(itemAction);
            });

            SetAllItemsVisibleAction allAction = null;
            // When there are several All children, each is added to actions, but only the last one
            // is passed to the combined action. With no All child, allAction stays null.
            ForeachElementInXPath(actionElement, "x:All", itemElement =>
            {
                string visibleExpr = GetInnerTextOrAttribute(itemElement, "Expr", propertyName, true);
                allAction = new SetAllItemsVisibleAction(ext, propertyName, visibleExpr, recordName);
                actions.Add(allAction);
            });

            // The combined action is always added, even when the ItemVisible element has no Item,
            // Default or All children.
            SetItemsCombinedVisibleAction combinedAction =
                new SetItemsCombinedVisibleAction(ext, propertyName, itemActions, allAction, recordName);
            actions.Add(combinedAction);
        }

        /// <summary>
        /// A null modifier is accepted. Otherwise it must contain "{expr}", checked
        /// case-sensitively. For example, "{expr} * 2" passes, while "x * 2" is reported.
        /// </summary>
        private void CheckModifier(string modifier, string propertyName, XmlElement propertyElement)
        {
            string modifierPattern = "{expr}";

            if (modifier != null && !modifier.Contains(modifierPattern))
                ErrorHandler.handleException(new ParserException(
                    string.Format(
                        "Invalid 'Modifier' attribute value in Value element for '{0}' property. It should contain parameter pattern '{1}'",
                        propertyName, modifierPattern),
                    GetPathTo(propertyElement, "Name")));
        }
    }
}
