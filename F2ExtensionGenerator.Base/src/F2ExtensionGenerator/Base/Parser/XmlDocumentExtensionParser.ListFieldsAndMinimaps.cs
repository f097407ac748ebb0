/*
 * Turns elements of an XML extension definition into specification objects for minimaps, images,
 * signature panels, list fields and record layouts. Some child elements are found by XPath through
 * the "x" prefix in NSMgr, others by matching child element names, and identifier problems go to
 * ErrorHandler, in most cases with a path to the offending node. ParseListField does the most
 * work: it resolves the named list property in ext.IdentifierScope and parses its layout inside a
 * pushed scope where a "Parent" list is promoted. It then attaches the listed validations to the
 * record type for the current page and marks the actions of outer properties and variables as used
 * by the list. ParseMinimap validates the built minimap and then declares a string property for it
 * in the identifier scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.ExternalValidators;
using F2ExtensionGenerator.Base.Specification.InternalValidators;
using F2ExtensionGenerator.Base.Specification.Layouts;
using System.Xml;
using PrivaVia.Linq;
using F2ExtensionGenerator.Base.Specification.DisplayTypes;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Types;
using F2ExtensionGenerator.Base.Specification.Variables;
using static PrivaVia.Utility.XmlExtensions.XmlExtensions;
using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;
using ListProperty = F2ExtensionGenerator.Base.Specification.Properties.ListProperty;
using Variable = F2ExtensionGenerator.Base.Specification.Variables.Variable;
using Constants = PrivaVia.F2.SelfService.Common.Constants;

namespace F2ExtensionGenerator.Base.Parser
{
    public partial class XmlDocumentExtensionParser : ExtensionParser, IExtensionParser
    {
        /// <summary>
        /// Name and MinimapId have their InnerText read without null checks, while Image, OpenUrl
        /// and CommitUrl become null when their elements are absent.
        /// </summary>
        private Minimap ParseMinimap(XmlElement innerContent, SubmissionExtension ext)
        {
            var xmlName = innerContent.SelectSingleElement("x:Name", NSMgr);

            // The name must pass the shared identifier rule, capped at
            // Constants.MaxIdentifierLength, and a failure is handed to ErrorHandler with the XML
            // path of this minimap element.
            if (!IdentifierValidation.IdentifierIsValid(xmlName.InnerText, Constants.MaxIdentifierLength))
                ErrorHandler.handleException(new ParserException($"Invalid identifier name '{xmlName.InnerText}'. Identifier names are restricted to certain characters, and a maximum length of {Constants.MaxIdentifierLength}. See the documentation for identifier naming rules for more detail.", GetPathTo(innerContent)));

            var xmlMinimapId = innerContent.SelectSingleElement("x:MinimapId", NSMgr);
            // Every Mapping child under each container is parsed in document order, one mapping
            // object per element, so the lists keep the order written in the XML.
            var xmlSelfServiceToMapMappings = innerContent.SelectElements("x:SelfServiceToMapMappings/x:Mapping", NSMgr);
            var xmlMapToSelfServiceMappings = innerContent.SelectElements("x:MapToSelfServiceMappings/x:Mapping", NSMgr);
            var xmlImage = innerContent.SelectSingleElement("x:Image", NSMgr);
            var xmlOpenUrl = innerContent.SelectSingleElement("x:OpenUrl", NSMgr);
            var xmlCommitUrl = innerContent.SelectSingleElement("x:CommitUrl", NSMgr);

            var minimap =
                new Minimap
                {
                    Name = xmlName.InnerText,
                    MinimapId = xmlMinimapId.InnerText,
                    SelfServiceToMapMappings = xmlSelfServiceToMapMappings.Select(xml => ParseSelfSeviceToMapMapping(xml, ext)).ToList(),
                    MapToSelfServiceMappings = xmlMapToSelfServiceMappings.Select(xml => ParseMapToSelfServiceMapping(xml, ext)).ToList(),
                    Image = xmlImage == null ? null : ParseMinimapElementImage(xmlImage),
                    OpenUrl = xmlOpenUrl?.InnerText,
                    CommitUrl = xmlCommitUrl?.InnerText
                };

            // Validation runs on the fully built minimap, so every mapping, the image and both
            // URLs are already in place when it is checked.
            ExtensionValidator.ValidateMinimap(minimap, ext);

            // Registers minimap.NameProperty in the current identifier scope as a string property
            // whose value is the minimap name. HasValueWhenHidden is set and it gets a basic
            // display type, so later scope lookups of that name resolve to this declaration.
            ext.IdentifierScope.DeclareProperty(new SimpleProperty(ext, minimap.NameProperty, minimap.Name, ExpressionType.StringType, "string", null, null, false)
                                                { HasValueWhenHidden = true, DisplayType = new BasicDisplayType() });
            return minimap;
        }

        /// <summary>
        /// FieldName is optional and checked against the identifier rule only when present. Url is
        /// read without a null check.
        /// </summary>
        private Minimap_Image ParseMinimapElementImage(XmlElement imageElement)
        {
            var xmlFieldName = imageElement.SelectSingleElement("x:FieldName", NSMgr);
            var fieldName = xmlFieldName != null ? xmlFieldName.InnerText : null;

            if (fieldName != null && !IdentifierValidation.IdentifierIsValid(fieldName, Constants.MaxIdentifierLength))
                ErrorHandler.handleException(new ParserException($"Invalid field name '{fieldName}'. Field names are restricted to certain characters, and a maximum length of {Constants.MaxIdentifierLength}. See the documentation for identifier naming rules for more detail.", GetPathTo(xmlFieldName)));

            var title = imageElement.SelectSingleElement("x:Title", NSMgr)?.InnerText;
            // A missing, empty or whitespace-only title (for example "   ") is replaced by the
            // fixed default text.
            if (string.IsNullOrWhiteSpace(title)) title = "Kortudsnit";

            return new Minimap_Image() { 
                Title = title,
                Url = imageElement.SelectSingleElement("x:Url", NSMgr).InnerText,
                FieldName = fieldName
            };
        }

        /// <summary>
        /// Both SelfServiceProperty and MapProperty are read as text with no null check or
        /// trimming.
        /// </summary>
        private MapToSelfServiceMapping ParseMapToSelfServiceMapping(XmlElement innerContent, SubmissionExtension ext)
        {
            return new MapToSelfServiceMapping()
            {
                SelfServiceProperty = innerContent.SelectSingleElement("x:SelfServiceProperty", NSMgr).InnerText,
                MapProperty = innerContent.SelectSingleElement("x:MapProperty", NSMgr).InnerText
            };
        }

        /// <summary>
        /// Pairs the self-service expression text with the map property name, both taken verbatim
        /// from their child elements.
        /// </summary>
        private SelfServiceToMapMapping ParseSelfSeviceToMapMapping(XmlElement innerContent, SubmissionExtension ext)
        {
            return new SelfServiceToMapMapping()
            {
                SelfServiceExpr = innerContent.SelectSingleElement("x:SelfServiceExpr", NSMgr).InnerText,
                MapProperty = innerContent.SelectSingleElement("x:MapProperty", NSMgr).InnerText
            };
        }

        /// <summary>
        /// Children are matched on XmlElement.Name, the qualified name, rather than through the
        /// NSMgr XPath used by the minimap parsers.
        /// </summary>
        private Image ParseImage(XmlElement imageElement, IExtensionIdentifierInfo ext, Property parentProperty = null)
        {
            var innerContentElements = imageElement.ChildNodes.OfType<XmlElement>();

            string visibleExpr = null;
            var xmlVisible = innerContentElements.FirstOrDefault(c => c.Name == "Visible");
            if (xmlVisible != null)
            {
                // Text inside Visible takes precedence; only when it is empty is the Expr
                // attribute required. For example, <Visible>a = 1</Visible> yields "a = 1", and
                // <Visible Expr="b"/> yields "b".
                if (!string.IsNullOrEmpty(xmlVisible.InnerText))
                    visibleExpr = xmlVisible.InnerText;
                else
                    visibleExpr = GetRequiredAttributeValue(xmlVisible, "Expr");
            }

            // ImageUrl is fetched with First, which throws InvalidOperationException when no such
            // child exists. RefUrl is optional, and a parent that is not a ListProperty is passed
            // as null.
            return new Image(
               ext,
               innerContentElements.First(c => c.Name == "ImageUrl").InnerText,
               innerContentElements.FirstOrDefault(c => c.Name == "RefUrl")?.InnerText,
               visibleExpr,
               GetRequiredAttributeValue(imageElement, "Tooltip"),
               GetOptionalAttributeValue(imageElement, "CssClass"),
               parentProperty as ListProperty,
               GetRequiredAttributeValue(imageElement, "AlternativeText")
           );
        }

        /// <summary>
        /// AutoNavigateToNextPage is read as an optional enum attribute, and CssClass stays null
        /// when the attribute is missing.
        /// </summary>
        private SignaturePanel ParseSignaturePanel(XmlElement innerContent)
        {
            var gotoNextPage = GetOptionalEnumAttributeValue<SignaturePanel.AutoNavigateToNextPageType>(innerContent, "AutoNavigateToNextPage");
            return new SignaturePanel(gotoNextPage.Value)
            {
                CssClass = GetOptionalAttributeValue(innerContent, "CssClass")
            };
        }

        /// <summary>
        /// Resolves the list property named by the Name attribute, parses its record layout in a
        /// nested scope, records per-page validations on the record type, and assembles the
        /// ListField with its buttons and flags.
        /// </summary>
        private ListField ParseListField(XmlElement listFieldElement, SubmissionExtension ext, int pageNo, Property grandParentProperty = null, string parentReadOnlyExpr = null)
        {
            var innerContentElements = listFieldElement.ChildNodes.OfType<XmlElement>();

            string listFieldName = GetOptionalAttributeValue(listFieldElement, "Name");
            string cssClass = GetOptionalAttributeValue(listFieldElement, "CssClass");

            // No property is passed, so the read-only expression is derived from this element and
            // the inherited parentReadOnlyExpr alone.
            string readOnly = GetReadOnlyValue(listFieldElement, ext, null, parentReadOnlyExpr);

            if (!ext.IdentifierScope.IsProperty(listFieldName)) ErrorHandler.handleError("Attempted to define ListField for unknown property: '" + listFieldName + "'");
            // A ListField may not sit inside a record layout, which the grandparent property
            // signals when it is non-null.
            if (grandParentProperty != null) ErrorHandler.handleError("Attempted do define a ListField inside a Layout for a Record: '" + listFieldName + "' inside Layout for '" + grandParentProperty.Name + "'");

            var listproperty = ext.IdentifierScope.GetProperty(listFieldName) as ListProperty;
            if (listproperty == null) ErrorHandler.handleError("Attempted to define ListField for a property which is not of type 'list': '" + listFieldName + "'");


            var recordType = listproperty.MyRecordType;


            // Records get the literal title "$Counter$" when RecordTitle is not given.
            string recordTitle = GetOptionalAttributeValue(listFieldElement, "RecordTitle") ?? "$Counter$";
            var showDefaultRecords = GetOptionalBoolAttributeValue(listFieldElement, "ShowDefaultRecords");
            var collapseRecordsOnReturn = GetOptionalBoolAttributeValue(listFieldElement, "CollapseRecordsOnReturn");


            var xmlAddButtonElement = innerContentElements.FirstOrDefault(n => n.Name == "AddButton");
            var disableAddButton = GetOptionalBoolAttributeValue(xmlAddButtonElement, "Disabled");

            var xmlDeleteButtonElement = innerContentElements.FirstOrDefault(n => n.Name == "DeleteButton");
            var disableDeleteButton = GetOptionalBoolAttributeValue(xmlDeleteButtonElement, "Disabled");

            var layoutElement = innerContentElements.FirstOrDefault(n => n.Name == "Layout");

            InnerContent innerContent = null;
            try
            {
                // The scope is pushed before "Parent" is promoted, so the promoted list and any
                // names declared while the layout is parsed stay in the nested scope. The finally
                // block pops it again even if layout parsing throws, keeping the scope stack
                // balanced for the caller.
                ext.PushScope();
                var parentProperty = new ListProperty(ext, "Parent", "Parent", null, listproperty.MyListType, listproperty.IsConstant);
                ext.IdentifierScope.PromoteList(parentProperty);
                // Without a Layout child, a default layout is built from all properties of the
                // record type.
                if (layoutElement == null)
                    innerContent = BuildDefaultRecordLayout(recordType.Properties.Cast<Property>(), listFieldName);
                else
                    innerContent = ParseInnerContent(layoutElement, ext, pageNo,
                        listproperty, readOnly);
            }
            finally
            {
                ext.PopScope();
            }


            var validationsElement = innerContentElements.FirstOrDefault(n => n.Name == "Validations");
            // A non-empty Validations element pads both per-page collections so index pageNo
            // exists. For example, with one existing page and pageNo 2, inline pages numbered 1
            // and 2 are added, and ExternalValidations grows from 1 to 3 empty lists.
            if (validationsElement != null && !validationsElement.IsEmpty) {
                var pageCount = recordType.InlineValidationPages.Count();
                for (; pageCount <= pageNo; pageCount++)
                    recordType.InlineValidationPages.Add(new InlineValidationPage(pageCount));

                while (recordType.ExternalValidations.Count() <= pageNo) {
                    recordType.ExternalValidations.Add(new List<ExternalValidation>());
                }
            }

            if (validationsElement != null) {
                foreach(XmlElement validationElement in validationsElement.ChildNodes.OfType<XmlElement>()) {
                    
                    string validationName = GetOptionalAttributeValue(validationElement, "Name");
                    if (validationName == null)
                        ErrorHandler.handleError("Validation is missing the 'Name' attribute at listfield '" + listFieldName + "'");

                    
                    // Inline validators are checked before external ones, so a name defined in
                    // both is treated as inline. The inline match is copied with this list's name
                    // added and put on the current page, and Single expects exactly one validator
                    // with that name.
                    if (recordType.InlineValidators.Exists(v=>v.ValidatorName == validationName)) {
                        recordType.InlineValidationPages.ElementAt(pageNo).InlineValidators.Add(recordType.InlineValidators.Single(v=>v.ValidatorName == validationName).CopyAndAddListName(listFieldName));
                    }
                    else if (recordType.ExternalValidators.Exists(v=>v.Name == validationName)) {
                        // External validations on this page are stored only as the pair of
                        // validator name and list name.
                        recordType.ExternalValidations.ElementAt(pageNo).Add(new ExternalValidation() {
                            Name = validationName,
                            ListName = listFieldName
                        });
                    }
                    else
                        ErrorHandler.handleError("Unknown validation '" + validationName + "' in listfield '" + listFieldName + "'");

                }
            }
            


            // Each button is parsed from its optional child element. Add, ShowAll and HideAll get
            // a default in the second argument, while the per-row buttons get a third-argument
            // default containing $Counter$.
            Button addButton, deleteButton, showButton, hideButton, showAllButton, hideAllButton;
            addButton = ParseButton(innerContentElements.FirstOrDefault(n => n.Name == "AddButton"), "Create new record", null);
            deleteButton = ParseButton(innerContentElements.FirstOrDefault(n => n.Name == "DeleteButton"), null, "Delete row $Counter$");
            showButton = ParseButton(innerContentElements.FirstOrDefault(n => n.Name == "ShowButton"), null, "Show row $Counter$");
            hideButton = ParseButton(innerContentElements.FirstOrDefault(n => n.Name == "HideButton"), null, "Hide row $Counter$");
            showAllButton = ParseButton(innerContentElements.FirstOrDefault(n => n.Name == "ShowAllButton"), "Show All", null);
            hideAllButton = ParseButton(innerContentElements.FirstOrDefault(n => n.Name == "HideAllButton"), "Hide All", null);


            var listInnerDataFields = innerContent.GetNextElement<DataField>().ToList();
            // DataFields are grouped by name, and the first group with more than one entry is
            // reported. For example, two DataFields named "Amount" give an error naming "Amount".
            var duplicatedDataField = listInnerDataFields.GroupBy(d => d.Name).FirstOrDefault(g => g.Count() > 1)?.First();
            if (duplicatedDataField != null) ErrorHandler.handleError("More than one DataField references the same Property '" + duplicatedDataField.Name + "' in the same listfield '" + listFieldName + "' on the same page. A Property can only be referenced in a DataField once per listfield per page.");

            // Data fields whose names are not record-type properties refer to outer properties or
            // variables. Every action of those outer members gets this list's name added to
            // UsedInLists.
            var globalLayoutDataFields = listInnerDataFields.Where(df => !recordType.IsProperty(df.Name));
            foreach (Property p in ext.IdentifierScope.Properties.Where(
                p => globalLayoutDataFields.Any(
                    gdf => gdf.Name == p.Name))) {
                p.Actions.DoForEach(a => a.UsedInLists.Add(listFieldName));
            }
            foreach (Variable v in ext.IdentifierScope.Variables.Where(
                v => globalLayoutDataFields.Any(
                    gdf => gdf.Name == v.Name))) {
                v.Actions.DoForEach(a => a.UsedInLists.Add(listFieldName));
            }

            // The record type's variable names are copied into an array for the ListField.
            var recordVariables = recordType.Variables.Select(v => v.Name).ToArray();


            string onLoad = GetOptionalAttributeValue(listFieldElement, "OnLoad");
            // OnLoad is optional, but when present it must satisfy the same identifier rule as
            // other names.
            if (onLoad != null && !IdentifierValidation.IdentifierIsValid(onLoad, Constants.MaxIdentifierLength))
                ErrorHandler.handleException(new ParserException($"Invalid List onLoad handler '{onLoad}'.", GetPathTo(listFieldElement)));

            return new ListField("Model")
            {
                Name = listFieldName,
                RecordTitle = recordTitle,
                CssClass = cssClass,
                Content = innerContent,
                AddButton = addButton,
                DeleteButton = deleteButton,
                ShowButton = showButton,
                HideButton = hideButton,
                ShowAllButton = showAllButton,
                HideAllButton = hideAllButton,
                RecordVariables = recordVariables,
                ShowDefaultRecords = showDefaultRecords,
                CollapseRecordsOnReturn = collapseRecordsOnReturn,
                DisableAddButton = disableAddButton,
                DisableDeleteButton = disableDeleteButton,
                OnLoad = onLoad
            };
        }

        /// <summary>
        /// Only the first child element is parsed as the layout content, using the read-only
        /// expression derived from this element, the parent property and the inherited expression.
        /// </summary>
        private RecordLayout ParseRecordLayout(XmlElement recordLayoutElement, SubmissionExtension ext, int pageNo, Property parentProperty = null, string parentReadOnlyExpr  = null)
        {
            var xmlLayout = recordLayoutElement.ChildNodes.OfType<XmlElement>().FirstOrDefault();

            // A new GUID becomes the layout's name, so each call yields a distinct name even for
            // identical XML.
            Guid localLayoutGuid = Guid.NewGuid();

            string readOnly = GetReadOnlyValue(recordLayoutElement, ext, parentProperty, parentReadOnlyExpr);

            var innerContent = ParseInnerContent(xmlLayout, ext, pageNo, parentProperty, readOnly);

            return new RecordLayout()
            {
                Content = innerContent,
                Name = localLayoutGuid.ToString()
            };
        }

        /// <summary>
        /// Only the Name child is read, and its text is taken without a null check.
        /// </summary>
        private MinimapImage ParseMinimapImage(XmlElement innerContent)
        {
            return new MinimapImage()
            {
                Name = innerContent.SelectSingleElement("x:Name", NSMgr).InnerText
            };
        }

    }
}
