/*
 * Turns the web action, autocomplete, drop-down list, input/output mapping, geo panel and document
 * panel elements of an extension's XML into specification objects. ParseWebAction and
 * ParseAutoComplete follow the same path: read attributes, the first JwtAuthorization child, the
 * format, the HTTP method, the Inputs and Outputs lists, and then CheckFormat on the method and
 * format pair. ParseDropDownList resolves the data source's record type through
 * GetDropDownDataSourceType, checks ItemValue, reads the title through ParseDropDownTitle and
 * parses the outputs. It then attaches the generated DropDownListProperty entries to that record
 * type. The instance counters DropDownTitleIdCounter, DropDownListIdCounter and
 * DropDownOutputIdCounter are shared by all calls and make generated names unique. Problems go to
 * ErrorHandler, and where the code goes on afterwards it supplies a fallback value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.Layouts;
using F2ExtensionGenerator.Base.Specification.Types;
using F2ExtensionGenerator.Base.Specification.Resources;
using F2ExtensionGenerator.Base.Specification.Properties;
using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;
using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;
using ListType = F2ExtensionGenerator.Base.Specification.Types.ListType;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.Utility.XmlExtensions;
using PrivaVia.Utility.StringExtensions;

namespace F2ExtensionGenerator.Base.Parser
{
    public partial class XmlDocumentExtensionParser : ExtensionParser, IExtensionParser
    {
        /// <summary>
        ///     Gets a web action.
        /// </summary>
        /// <param name="webActionElement"></param>
        /// <param name="isPageWebAction"></param>
        /// <returns></returns>
        private WebAction ParseWebAction(XmlElement webActionElement, Property parentProperty = null, bool isPageWebAction = false)
        {
            // Title and Url are required; the title is also reused in every later error message
            // for this web action.
            string title = GetRequiredAttributeValue(webActionElement, "Title");
            string url = GetRequiredAttributeValue(webActionElement, "Url");
            string method = GetOptionalAttributeValue(webActionElement, "Method");
            string executeOn = GetOptionalAttributeValue(webActionElement, "ExecuteOn");
            // A missing ExecuteOn gives None; a present value goes through Enum.Parse, which is
            // case-sensitive and throws on a name the enum does not define.
            PageWebActionExecuteOnEnum pageWebActionExecuteOnEnum = executeOn == null ?
                PageWebActionExecuteOnEnum.None : (PageWebActionExecuteOnEnum)Enum.Parse(typeof(PageWebActionExecuteOnEnum), executeOn);

            // XML and JSON are passed as the allowed formats, with JSON as the fallback.
            var format = ParseFormatTypeFromElement(webActionElement, new List<FormatType> { FormatType.XML, FormatType.JSON }, FormatType.JSON);

            // Only the first JwtAuthorization element counts; when there is none, FirstOrDefault
            // yields null and that null is handed as is to the attribute lookups below.
            var jwtAuthorization = webActionElement.SelectNodes("x:Authorization/x:JwtAuthorization", NSMgr).Cast<XmlElement>().FirstOrDefault();
            var receiver = GetOptionalAttributeValue(jwtAuthorization, "Receiver");
            var secret = GetOptionalAttributeValue(jwtAuthorization, "Secret");
            string cssClass = GetOptionalAttributeValue(webActionElement, "CssClass");
            string onLoad = GetOptionalAttributeValue(webActionElement, "OnLoad");

            // Each Output element becomes an Output holding its inner text as the field name and
            // its optional ServiceParameter attribute.
            var outputs = webActionElement.SelectNodes("x:Outputs/x:Output", NSMgr).OfType<XmlElement>()
                .Select(elem => ParseOutputProperty(elem)).ToList();

            // The RetryLogic child is matched by its literal element Name rather than through the
            // x: prefix and NSMgr that the other lookups use; a missing child gives null, which
            // the callee turns into DoNothing.
            var pageWebActionRetryLogic = ParsePageWebActionRetryLogic(
                webActionElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "RetryLogic"),
                pageWebActionExecuteOnEnum,
                title);

            HttpMethodType httpMethod;
            // The method is compared after ToUpper, so "post" gives Post and an absent Method
            // gives Get.
            if (method == null || method.ToUpper() == "GET")
                httpMethod = HttpMethodType.Get;
            else if (method.ToUpper() == "POST")
                httpMethod = HttpMethodType.Post;
            else
            {
                // Any other method, for example "PUT", is reported, and Get is used so that a
                // WebAction can still be built.
                ErrorHandler.handleException(new ParserException($"Unsupported HTTP method '{method}' for web action '{title}'."));
                httpMethod = HttpMethodType.Get;
            }

            var inputElements = webActionElement.SelectNodes("x:Inputs/x:Input", NSMgr).OfType<XmlElement>();
            // Each input becomes a pair of (field name from inner text, service parameter name);
            // see ParseInputProperty for the fallbacks.
            List<KeyValuePair<string, string>> properties = inputElements.Select(p => ParseInputProperty(p)).ToList();

            // Runs only after both the method and the format are settled, because it checks the
            // two together.
            CheckFormat(httpMethod, format, $"Webaction with title '{title}'");

            // PropertyName stays null for a web action parsed without a parent property.
            return new WebAction
            {
                Title = title,
                PropertyName = parentProperty?.Name,
                Url = url,
                Method = httpMethod,
                Format = format,
                Properties = properties,
                Receiver = receiver,
                Secret = secret,
                CssClass = cssClass,
                OnLoad = onLoad,
                ParentProperty = parentProperty,
                IsPageWebAction = isPageWebAction,
                PageWebActionRetryLogic = pageWebActionRetryLogic,
                PageWebActionExecuteOn = pageWebActionExecuteOnEnum,
                Outputs = outputs
            };
        }

        /// <summary>
        /// Parses the <RetryLogic> XML element of a PageWebAction
        /// </summary>
        /// <param name="retryLogicElement"></param>
        /// <param name="executeOn"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        private PageWebActionRetryLogic ParsePageWebActionRetryLogic(
            XmlElement retryLogicElement,
            PageWebActionExecuteOnEnum executeOn,
            string title)
        {
            // Without a RetryLogic element every case gets the DoNothing behaviour.
            if (retryLogicElement == null)
                return new PageWebActionRetryLogic(PageWebActionRetryLogicEnum.DoNothing);

            // The element's inner text is the default behaviour; the three attributes below
            // override it for their specific situations.
            var innerText = retryLogicElement.InnerText;
            var onReload = GetOptionalAttributeValue(retryLogicElement, "OnReload");
            var fromNextPage = GetOptionalAttributeValue(retryLogicElement, "FromNextPage");
            var fromPreviousPageExceptFirst = GetOptionalAttributeValue(retryLogicElement, "FromPreviousPageExceptFirst");

            // Only attributes that are present but empty ("") are reported here; absent attributes
            // are null and fall back to the default.
            if (new List<string> { onReload, fromNextPage, fromPreviousPageExceptFirst }
                .Any(str => str == ""))
                ErrorHandler.handleError($"RetryLogic for PageWebAction with title '{title}' has an empty attribute.");

            // GetValueOrDefault() with no argument falls back to the enum's zero value when the
            // inner text does not convert to a value.
            var defaultValue = PageWebActionRetryLogic.StringToPageWebActionRetryLogicEnum(innerText)
                .GetValueOrDefault();

            // Whenever an attribute converts to no value, it inherits defaultValue, so an element
            // with only inner text applies that one behaviour to all three cases.
            var onReloadEnum = PageWebActionRetryLogic.StringToPageWebActionRetryLogicEnum(onReload)
                .GetValueOrDefault(defaultValue);

            var fromNextPageEnum = PageWebActionRetryLogic.StringToPageWebActionRetryLogicEnum(fromNextPage)
                .GetValueOrDefault(defaultValue);

            var fromPreviousPageExceptFirstEnum = PageWebActionRetryLogic.StringToPageWebActionRetryLogicEnum(fromPreviousPageExceptFirst)
                .GetValueOrDefault(defaultValue);

            // Only the inner-text default is checked against Submit; the three per-situation
            // values are not part of this check.
            if (executeOn == PageWebActionExecuteOnEnum.Submit
                && defaultValue == PageWebActionRetryLogicEnum.ShowButtonOnError)
            {
                ErrorHandler.handleError($"RetryLogic 'ShowButtonOnError' is not valid for PageWebAction with title '{title}' because ExecuteOn set to 'Submit'.");
            }

            return new PageWebActionRetryLogic(
                defaultValue,
                onReloadEnum,
                fromNextPageEnum,
                fromPreviousPageExceptFirstEnum);
        }

        /// <summary>
        /// Reads an AutoComplete element in the same way as a web action, adding MinLength and
        /// Delay settings.
        /// </summary>
        private AutoComplete ParseAutoComplete(XmlElement autoCompleteElement, string propertyName, Property parentProperty = null)
        {
            string url = GetRequiredAttributeValue(autoCompleteElement, "Url");
            string method = GetOptionalAttributeValue(autoCompleteElement, "Method");
            // MinLength is 2 and Delay is 300 when the attribute is absent; a present value comes
            // from GetOptionalIntAttributeValue.
            int minLength = GetOptionalIntAttributeValue(autoCompleteElement, "MinLength") ?? 2;
            int delay = GetOptionalIntAttributeValue(autoCompleteElement, "Delay") ?? 300;

            // As with web actions, only the first JwtAuthorization element is read, and a null
            // element is passed on to the attribute lookups.
            var jwtAuthorization = autoCompleteElement.SelectNodes("x:Authorization/x:JwtAuthorization", NSMgr).Cast<XmlElement>().FirstOrDefault();
            var receiver = GetOptionalAttributeValue(jwtAuthorization, "Receiver");
            var secret = GetOptionalAttributeValue(jwtAuthorization, "Secret");

            // XML and JSON are allowed, with JSON as the fallback.
            var format = ParseFormatTypeFromElement(autoCompleteElement, new List<FormatType> { FormatType.XML, FormatType.JSON }, FormatType.JSON);
            HttpMethodType httpMethod;

            // Case-insensitive through ToUpper; an absent Method means Get.
            if (method == null || method.ToUpper() == "GET")
                httpMethod = HttpMethodType.Get;
            else if (method.ToUpper() == "POST")
                httpMethod = HttpMethodType.Post;
            else
            {
                // Unsupported methods are reported with the property name as context, and Get is
                // used as the fallback.
                ErrorHandler.handleException(new ParserException($"Unsupported HTTP method '{method}' for AutoComplete in DataField element for '{propertyName}'."));
                httpMethod = HttpMethodType.Get;
            }

            var inputElements = autoCompleteElement.SelectNodes("x:Inputs/x:Input", NSMgr).OfType<XmlElement>();
            // Inputs map field names to service parameters, with the same fallbacks as for web
            // actions.
            var properties = inputElements.Select(p => ParseInputProperty(p)).ToList();
            var outputs = autoCompleteElement.SelectNodes("x:Outputs/x:Output", NSMgr).OfType<XmlElement>()
                .Select(elem => ParseOutputProperty(elem)).ToList();

            // The method and format combination is checked only after both are resolved.
            CheckFormat(httpMethod, format, $"Autocomplete in property '{propertyName}'");

            return new AutoComplete
            {
                PropertyName = propertyName,
                Url = url,
                Method = httpMethod,
                Format = format,
                MinLength = minLength,
                Delay = delay,
                Properties = properties,
                Outputs = outputs,
                Receiver = receiver,
                Secret = secret,
                ParentProperty = parentProperty
            };
        }

        /// <summary>
        /// Finds a Title in a DropDownList.
        /// Converts any expression into a DropDownListProperty.
        /// </summary>
        /// <param name="itemTitleElement"></param>
        /// <param name="ext"></param>
        /// <param name="titleProperties">list of DropDownListProperty's</param>
        /// <returns></returns>
        private DropDownList.Title ParseDropDownTitle(XmlElement itemTitleElement, SubmissionExtension ext, ListProperty list, out List<Property> titleProperties, string errorContext = "")
        {
            // titleProperties is always assigned, even for a missing element, so the caller can
            // AddRange it without a null check.
            titleProperties = new List<Property>();
            var title = new DropDownList.Title();

            if (itemTitleElement == null)
                return title;

            // InnerText joins the text of all descendants, so for
            // <ItemTitle><Text>Foo</Text></ItemTitle> it is "Foo" as well; the duplicate check
            // below relies on this.
            var titleOld = itemTitleElement.InnerText;
            // Both child lookups default to "" when the child is absent.
            var titleNew = GetOptionalSingleNodeInnerText(itemTitleElement, "x:Text", "");
            var titleExpr = GetOptionalSingleNodeInnerText(itemTitleElement, "x:Expr", "");

            // Priority is <Text>, then <Expr>, then plain inner text.
            if (!titleNew.IsNullOrEmpty())
            {
                title.TitleString = titleNew;
                // Text given in a <Text> child is marked as merge text rather than as a record
                // property name.
                title.IsMergeText = true;
            }
            else if (!titleExpr.IsNullOrEmpty())
            {
                // The expression must produce a string and is checked with the list's record as
                // scope, so it can refer to fields of the items.
                Expr ex = ExtensionValidator.VerifyExpressionType(ExpressionType.StringType, titleExpr, ext, errorContext, list);

                // Post-increment: with the counter at 0 the name is
                // "DropDownListTitleIdentifier_0", and the counter becomes 1.
                title.TitleString = $"DropDownListTitleIdentifier_{DropDownTitleIdCounter++}";
                // The generated property holds the verified expression under the generated name,
                // which becomes the TitleString.
                titleProperties.Add(new DropDownListProperty(ext, title.TitleString, "title", ex, ExpressionType.StringType, list.MyRecordType, getClrTypeName(ExpressionType.StringType)));
            }
            else if (titleOld != null)
            {
                // Plain inner text must name a string property of the data source record.
                ValidateItemInDropDownList(titleOld, list.MyRecordType, "ItemTitle", errorContext);

                title.TitleString = titleOld;
            }

            // Check that there is no title defined in two ways, or no title at all (can only set one way)
            bool hasDuplicateTitle = false;
            // With exactly one child, the trimmed InnerText equals that child's text;
            // <Text>A</Text><Expr>B</Expr> gives "AB", which differs from "A" and flags a
            // duplicate.
            if (!titleExpr.IsNullOrEmpty() && titleExpr?.Trim() != itemTitleElement.InnerText?.Trim())
                hasDuplicateTitle = true;
            if (!titleNew.IsNullOrEmpty() && titleNew?.Trim() != itemTitleElement.InnerText?.Trim())
                hasDuplicateTitle = true;
            if (hasDuplicateTitle)
                ErrorHandler.handleError($"{errorContext}: ItemTitle must specify exactly one title, either <Text>, <Expr> or as inner text");

            return title;
        }

        /// <summary>
        ///  Gets a DropDownList.
        /// </summary>
        /// <param name="dropDownListElement"></param>
        /// <param name="propertyName">The name of the property the drop down is attached to. (Used for unique identification)</param>
        /// <param name="ext">The extension in which the DropDownList appears (used to look up any expressions and property names)</param>
        /// <param name="parentProperty"></param>
        private DropDownList ParseDropDownList(XmlElement dropDownListElement, string propertyName, SubmissionExtension ext, Property parentProperty = null)
        {
            // Collects the generated DropDownListProperty entries from the title and from the
            // outputs; they are added to the record type at the end.
            List<Property> properties = new List<Property>();

            // Check type of property, must be string for drop down list
            if (ext.IdentifierScope.IsProperty(propertyName))
            {
                // The string-type check runs only when propertyName is a known property in the
                // extension's scope.
                var type = ext.IdentifierScope.GetProperty(propertyName).Type.BaseType;
                if (type != ExpressionType.TypeId.String)
                    ErrorHandler.handleError($"DropDownList can only be used on DataFields for properties of type string, but '{propertyName}' is type '{type}'.");
            }

            // DataSource is a required child element whose text names a property, a resource or an
            // expression.
            var dataSource = GetSingleNodeInnerText(dropDownListElement, "x:DataSource");
            // Returns null after reporting when no suitable source is found; the later validations
            // skip a null record type.
            var DataSourceType = GetDropDownDataSourceType(propertyName, dataSource, ext, out var dataSourceExpression);

            // The data source
            var DataSource = new ListType(propertyName, DataSourceType);
            // Wraps the source record in a list property named "listType" so that title and output
            // expressions can be verified against the item's fields.
            var DataSourceListprop = new ListProperty(ext, "listType", "listType", null, DataSource, false);

            // The data fields
            string itemValue = GetSingleNodeInnerText(dropDownListElement, "x:ItemValue");
            // ItemValue must be a string property of the source record.
            ValidateItemInDropDownList(itemValue, DataSourceType, "ItemValue", propertyName);

            var itemTitleElement = dropDownListElement.SelectSingleNode("x:ItemTitle", NSMgr) as XmlElement;
            // The context string "DropDownList: {propertyName}" prefixes any title errors.
            DropDownList.Title title = ParseDropDownTitle(itemTitleElement, ext, DataSourceListprop, out var titleProperties, $"DropDownList: {propertyName}");
            properties.AddRange(titleProperties);
            // Without a usable title, the value field is shown as the title: ItemValue "Code" with
            // no ItemTitle gives ItemTitle "Code".
            var itemTitle = string.IsNullOrEmpty(title?.TitleString) ? itemValue : title.TitleString;

            // ToList runs the lazy output iterator once, here, so empty outputs are reported and
            // the output counter advances a single time.
            var outputs = ParseDropDownListOutput(
                dropDownListElement.SelectNodes("x:Outputs/x:Output", NSMgr).OfType<XmlElement>(),
                propertyName)
                .ToList();

            // Check that no two outputs write to the same property
            var outputsThatWriteToMoreThanOnce = outputs.GroupBy(o => o.Destination).Where(g => g.Count() > 1);
            // Every destination written by more than one output is reported once, however many
            // outputs share it.
            foreach (var duplicateOutput in outputsThatWriteToMoreThanOnce)
                ErrorHandler.handleError($"There are more than one output to the property '{duplicateOutput.Key}' in the DropDownList for DataField '{propertyName}'.");

            foreach (var output in outputs)
            {
                // Writing the selection back into the drop-down's own property is reported as an
                // error.
                if (output.Destination == propertyName)
                    ErrorHandler.handleError($"An output in the DropDownList for DataField '{propertyName}' cannot refer to the property itself.");

                // The output expression checks need a resolved record type.
                if (DataSourceListprop != null && DataSourceType != null)
                {
                    // Output Source Expression
                    if (output.SourceExpression != null && ext.IdentifierScope.IsProperty(output.Destination))
                    {
                        // This is coupling js output expression parsing to web output expression parsing #HACK
                        ExpressionType destinationType = ext.IdentifierScope.GetProperty(output.Destination).Type;
                        // The source expression must produce the destination property's type and
                        // is checked against the item record's fields.
                        Expr ex = ExtensionValidator.VerifyExpressionType(destinationType, output.SourceExpression, ext,
                            $" of the property '{output.Destination}' in the DropDownList for DataField '{propertyName}'.", DataSourceListprop);

                        // Checks if the source expression matches any of the record's properties
                        if (DataSourceType.IsProperty(output.SourceExpression))
                        {
                            // A source that is just a record property name is used directly,
                            // replacing the generated "DropDownOutputN" name; any other expression
                            // keeps the generated name and gets its own DropDownListProperty.
                            output.SourceName = output.SourceExpression;
                        }
                        else
                        {
                            // This is coupling js output expression parsing to web output expression parsing #HACK
                            properties.Add(new DropDownListProperty(ext, output.SourceName, "title", ex, destinationType, DataSourceType, getClrTypeName(destinationType)));
                        }
                    }
                }
            }


            if (DataSourceListprop != null && DataSourceType != null)
            {
                // Adds to the record type itself, so drop-downs that share a data source record
                // build up each other's generated properties.
                DataSourceType.DropDownListProperties.AddRange(properties);
            }

            // Pre-increment: with the counter at 0 this drop-down's id is "DropDownList1".
            return new DropDownList
            {
                ParentProperty = parentProperty,
                InternalId = "DropDownList" + ++DropDownListIdCounter,
                DataField = propertyName,
                DataSourceExpression = dataSourceExpression,
                DataSourceType = DataSource,
                ItemTitle = itemTitle,
                TitleIsMergeText = title.IsMergeText,
                ItemValue = itemValue,
                Outputs = outputs
            };
        }

        /// <summary>
        /// Validates that the item is a String property on the dataSource record.
        /// I.E - Will error if the item is not a property of the record or if the property is not a string.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="recordType"></param>
        private void ValidateItemInDropDownList(string item, PrivaVia.F2.UIRules.Utility.Types.RecordType recordType, string itemName, string propertyName)
        {
            // A data source that could not be resolved has already been reported.
            if (recordType == null)
                return;
            // The name must exist on the record; otherwise the error names both the item and the
            // record.
            if (!recordType.IsProperty(item))
            {
                ErrorHandler.handleError($"{itemName} for the DropDownList for DataField '{propertyName}' referes to an unknown record property '{item}'" +
                    $" in the record '{recordType.Name}'.");
            }
            else
            {
                // An existing property must also have the string base type.
                ExpressionType.TypeId type = recordType.GetProperty(item).Type.BaseType;
                if (type != ExpressionType.TypeId.String)
                    ErrorHandler.handleError($"{itemName} '{item}' for the DropDownList for DataField '{propertyName}' must be of type string, but is '{type}'.");
            }
        }

        /// <summary>
        /// Parses an output from a DropDownList.
        /// </summary>
        /// <param name="es"></param>
        /// <param name="parentPropertyName"></param>
        /// <returns></returns>
        private IEnumerable<DropDownList.Output> ParseDropDownListOutput(IEnumerable<XmlElement> es, string parentPropertyName)
        {
            // This is an iterator; nothing runs until the caller enumerates, and enumerating twice
            // would repeat the errors and the counter increments.
            foreach (var e in es)
            {
                // An output with blank inner text has no destination; it is reported and left out
                // of the result.
                if (StringExtensions.IsNullOrWhiteSpace(e.InnerText))
                {
                    // GetPathTo places the position of the element in the error.
                    ErrorHandler.handleException(new ParserException($"Missing or empty inner value for output (in output for '{parentPropertyName}').", GetPathTo(e, null)));
                    continue;
                }

                // Only outputs with a destination are parsed further.
                yield return ParseDropDownListOutputProperty(e);
            }
        }

        /// <summary>
        /// Parses a single output from a DropDownList.
        /// </summary>
        /// <param name="o">the output element</param>
        /// <returns></returns>
        private DropDownList.Output ParseDropDownListOutputProperty(XmlElement o)
        {
            // Destination keeps the raw inner text, while Source is required and trimmed;
            // SourceName gets a unique pre-incremented name such as "DropDownOutput1", which
            // ParseDropDownList may replace.
            return new DropDownList.Output
            {
                Destination = o.InnerText,
                SourceExpression = GetRequiredAttributeValue(o, "Source").Trim(),
                SourceName = $"DropDownOutput{++DropDownOutputIdCounter}"
            };
        }

        /// <summary>
        /// Returns the RecordType of the datasource for the DropDownList.
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="ext"></param>
        /// <returns></returns>
        private RecordType GetDropDownDataSourceType(string propertyName, string dataSource, SubmissionExtension ext, out Expr expression)
        {
            // The data source text is parsed as an expression up front and handed back through the
            // out parameter on every path, even when it resolves as a property or a resource.
            expression = ExtensionParser.GetExpression(dataSource, ext);

            // Shared start of every error message below.
            string errorPrefix = $"DataSource '{dataSource}' for the DropDownList for DataField '{propertyName}' referes to ";

            // Data Source refers to list property
            if (ext.IdentifierScope.IsProperty(dataSource))
            {
                // Properties are checked first, then resources, then the expression.
                var property = ext.IdentifierScope.GetProperty(dataSource);

                // A property that is not a list is reported, and the search goes on to the
                // resources.
                if (property is ListProperty listProperty)
                    return listProperty.MyRecordType;
                else
                    ErrorHandler.handleError(errorPrefix + $"a property '{dataSource}' that is not a list.");
            }

            // Data Source refers to list resource
            IResource resource = ext.Resources.FirstOrDefault(res => res.Name == dataSource);
            // The first resource with the exact same name is used.
            if (resource != null)
            {
                // The resource must be a list whose items are records.
                if (resource.Type is ListType listType && listType.ItemType is RecordType recordType)
                    return recordType;
                else
                    ErrorHandler.handleError(errorPrefix + $"a resource '{dataSource}' that is not a list.");
            }

            // Data Source refers to an expression (for instance a filter on another DataField)
            if (expression != null)
            {
                // The expression is used only when its type is a list.
                if (expression.Info.Type.BaseType != ExpressionType.TypeId.List)
                    ErrorHandler.handleError(errorPrefix + $"an expression '{dataSource}' that is not a list.");
                else
                {
                    // A list of non-record items is reported separately from a non-list
                    // expression.
                    var listType = expression.Info.Type as ListType;
                    if (listType?.ItemType is RecordType returnType)
                        return returnType;
                    else
                        ErrorHandler.handleError(errorPrefix + $"an expression '{dataSource}' that is not a list of records.");
                }
            }

            // No suitable datasource was found
            ErrorHandler.handleError(errorPrefix + "an unknown resource or list property.");
            // Reached after every failed case; each failed case above reports its own error as
            // well as this final one.
            return null;
        }

        /// <summary>
        /// Parses an InputProperty from <Input Name='DelvDateFrom'>Header.DelvDateFrom</Input>.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private KeyValuePair<string, string> ParseInputProperty(XmlElement p)
        {
            // The inner text names the field; the service parameter comes from ServiceParameter,
            // else Name, else the field name itself, so the summary example gives
            // ("Header.DelvDateFrom", "DelvDateFrom").
            var name = p.InnerText;
            // The ?? only checks for null: ServiceParameter="" is taken here, and Name is then not
            // consulted.
            var serviceParameter = GetOptionalAttributeValue(p, "ServiceParameter") ?? GetOptionalAttributeValue(p, "Name");
            // An empty or missing service parameter falls back to the field name.
            if (string.IsNullOrEmpty(serviceParameter))
                serviceParameter = name;

            return new KeyValuePair<string, string>(name, serviceParameter);
        }

        /// <summary>
        /// Parses an output property from <Output ServiceParameter="the service parameter">Header.Suppl1</Header>.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private Output ParseOutputProperty(XmlElement o)
        {
            // ServiceParameter stays null when the attribute is absent.
            return new Output { FieldName = o.InnerText, ServiceParameter = GetOptionalAttributeValue(o, "ServiceParameter") };
        }

        /// <summary>
        /// Parses a GeoPanel.
        /// </summary>
        /// <param name="geoElement"></param>
        /// <returns></returns>
        private GeoPanel ParseGeoPanel(XmlElement geoElement)
        {
            // A geo panel carries only its optional CSS class.
            return new GeoPanel()
            {
                CssClass = GetOptionalAttributeValue(geoElement, "CssClass")
            };
        }

        /// <summary>
        /// Parses a geo-<Document>-Panel.
        /// Documents with empty names on a Geopanel is not allowed as that enforces the creation of sub documents.
        /// </summary>
        /// <param name="docElement"></param>
        /// <returns></returns>
        private DocumentPanel ParseDocumentPanel(XmlElement docElement)
        {
            // Each Document child of the panel becomes one PanelDocument.
            var documentElements = docElement.SelectElements("x:Document", NSMgr);
            var documents = new List<PanelDocument>();

            foreach (var d in documentElements)
            {
                // An empty Name is reported, but the document is still added to the list.
                var name = GetRequiredAttributeValue(d, "Name");
                if (string.IsNullOrEmpty(name))
                    ErrorHandler.handleError("DocumentPanel Name attribute is empty");

                documents.Add(new PanelDocument { Name = name });
            }

            // The panel takes the documents in the order of the XML and the panel's optional CSS
            // class.
            return new DocumentPanel()
            {
                Documents = documents,
                CssClass = GetOptionalAttributeValue(docElement, "CssClass")
            };
        }
    }
}
