/*
 * Reads the sections of an F2 extension XML document into specification objects, using XPath
 * queries that resolve the x prefix through the shared NSMgr namespace manager. Most section
 * readers take the whole document, look up a fixed path under /x:F2Extension, and return null or
 * an empty collection when that section is absent, so callers can tell a missing section from an
 * empty one. Type parsing works against ext.IdentifierScope: a record type must already be
 * declared there before ParseRecordTypePhase2 fills in its properties, variables and validators,
 * and a list type is accepted only if it names a known record type. Invalid input is reported
 * through ErrorHandler's handleError and handleException, whose behaviour decides whether parsing
 * goes on, while a few paths throw ParserException directly. ParseProducts checks ext.Payment, so
 * payment information must be set on the extension before products are parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.SelfService.Common.DataTypes;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Parsing;
using PrivaVia.Utility;
using PrivaVia.Utility.XmlExtensions;
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.ExternalValidators;
using ExternalValidator = PrivaVia.F2.SelfService.Common.ExternalValidators.ExternalValidator;
using F2ExtensionGenerator.Base.Specification.Products;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Types;
using F2ExtensionGenerator.Base.Specification.Variables;
using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;
using Variable = F2ExtensionGenerator.Base.Specification.Variables.Variable;

namespace F2ExtensionGenerator.Base.Parser
{
    public partial class XmlDocumentExtensionParser : ExtensionParser, IExtensionParser
    {

        /// <summary>
        /// Second pass over a Record element: the record type itself was already declared in the
        /// identifier scope, and this pass attaches its properties, variables, inline validators
        /// and external validators. Properties must be declared before variables are checked
        /// against them, because the duplicate-name check below compares each variable with the
        /// parsed property list.
        /// </summary>
        private void ParseRecordTypePhase2(XmlDocument extensionXml, SubmissionExtension ext, XmlElement recordElement)
        {
            #region Read many attributes, fail on any invalid

            string recordName = GetRequiredAttributeValue(recordElement, "Name");
            // An invalid record name makes the method return without reporting anything here and
            // without touching the scope, so nothing else about this record is parsed.
            if (!IdentifierValidation.IdentifierIsValid(recordName, Constants.MaxIdentifierLength)) return;
            // The cast assumes the scope holds a RecordType under this name, which the first pass
            // is expected to have declared.
            RecordType recordType = (RecordType)ext.IdentifierScope.GetRecordType(recordName);

            List<Property> properties = ParseRecordProperties(extensionXml, ext, recordElement, recordName);
            recordType.DeclareProperties(properties);

            List<Variable> variables = ParseVariables(recordElement, "x:Variables/x:Variable", ext, recordName);
            // A variable may not share its name with a property of the same record. Each clash is
            // reported separately, and the variables are still declared afterwards.
            foreach (var variable in variables)
                if (properties.Any(prop => prop.Name == variable.Name))
                    ErrorHandler.handleError(string.Format("In the record type '{0}' a property and a variable is defined with the same name: '{1}'",
                                                           recordName, variable.Name));
            recordType.DeclareVariables(variables);

            // Inline validators get the record type itself, so they can see the properties and
            // variables declared just above.
            recordType.InlineValidators = ParseInlineValidatorsForRecords(recordElement, ext, recordType);
            // Only Validator elements directly under this record's Validators element are read,
            // relative to recordElement.
            recordType.ExternalValidators = ParseExternalValidators(recordElement, "x:Validators/x:Validator");
            #endregion
        }

        private List<Property> ParseRecordProperties(XmlDocument extensionXml, SubmissionExtension ext,
                                                     XmlElement recordElement, string name)
        {
            // Properties are found by record name with an absolute XPath from the document root,
            // not relative to recordElement. For example, for name Person the query selects every
            // Property under the Record whose Name attribute is 'Person'.
            return ParseProperties(extensionXml, string.Format("//x:F2Extension/x:Types/x:Record[@Name='{0}']/x:Properties/x:Property", name), ext, name);
        }

        /// <summary>
        /// Declares a named list type whose element type must be an already known record type, for
        /// example Name="People" with Type="Person".
        /// </summary>
        private void ParseListType(XmlDocument extensionXml, SubmissionExtension ext, XmlElement listElement)
        {
            #region Read many attributes, fail on any invalid

            string name = GetRequiredAttributeValue(listElement, "Name");
            string type = GetRequiredAttributeValue(listElement, "Type");

            // An invalid list name is reported through handleException; whether the declaration
            // below still runs depends on how ErrorHandler handles the exception.
            if (!IdentifierValidation.IdentifierIsValid(name, Constants.MaxIdentifierLength)) ErrorHandler.handleException(
                new ParserException("Invalid List name '" + name + "'.", GetPathTo(listElement)));

            if (!ext.IdentifierScope.IsRecordType(type))
            {
                // Builds a quoted list of every declared record type name, for example
                // 'Person','Address', so the error message shows which values would have been
                // valid.
                var allowedRecordTypeList = ext.IdentifierScope.Types.OfType<RecordType>().Select(t => "'" + t.Name + "'");

                ErrorHandler.handleException(
                    new ParserException("Invalid Record type '" + type + "' for List '" + name +
                                        "'. List type must refer to a Record type. Defined Record types: " + string.Join(",", allowedRecordTypeList) + ".",
                                        GetPathTo(listElement)));
            }

            // The element type is looked up in the scope again here instead of reusing an earlier
            // lookup.
            ext.IdentifierScope.DeclareListType(new ListType(name, ext.IdentifierScope.GetRecordType(type)));
            #endregion
        }

        /// <summary>
        /// Returns null when there is no NavigationPanel element. When the element exists, each
        /// missing attribute gets its own default: orientation Both, 5 pages in focus, and
        /// navigation only to previous pages.
        /// </summary>
        private NavigationPanelInformation ParseNavigationPanel(XmlDocument extensionXml)
        {
            var element = (XmlElement)extensionXml.SelectSingleNode("/x:F2Extension/x:Layout/x:NavigationPanel", NSMgr);
            if (element != null)
            {
                var orientationString = GetOptionalAttributeValue(element, "Orientation");
                var pagesInFocus = GetOptionalAttributeValue(element, "PagesInFocus");
                var navigationsAllowed = GetOptionalAttributeValue(element, "NavigationsAllowed");

                return new NavigationPanelInformation
                    {
                        Orientation = orientationString != null ? (OrientationType)Enum.Parse(typeof(OrientationType), orientationString) : OrientationType.Both,
                        PagesInFocus = ParseExtensions.TryParseStruct<string, int>(pagesInFocus, int.TryParse) ?? 5,
                        NavigationsAllowed =
                            navigationsAllowed != null
                                ? (NavigationsAllowedType)Enum.Parse(typeof(NavigationsAllowedType), navigationsAllowed)
                                : NavigationsAllowedType.OnlyToPreviousPages
                    };
            }
            else
                return null;
        }

        /// <summary>
        /// Returns an empty list when there is no Languages element. When the element exists, every
        /// Language child is checked, and at least one language must survive the checks.
        /// </summary>
        private List<Language> ParseLanguages(XmlDocument extensionXml)
        {
            var languagesXml = (XmlElement)extensionXml.SelectSingleNode("/x:F2Extension/x:Languages", NSMgr);
            List<Language> languages = new List<Language>();
            if (languagesXml != null)
            {
                var path = string.Format("//x:F2Extension/x:Languages/x:Language");
                // The path is absolute, so the Language elements are selected from the document
                // root rather than from languagesXml.
                ForeachElementInXPath(extensionXml, path, delegate(XmlElement languageElement)
                {
                    #region Read many attributes, fail on any invalid

                    string key = GetRequiredAttributeValue(languageElement, "Key");
                    string title = GetRequiredAttributeValue(languageElement, "Title");
                    Language language = new Language(key, title);

                    // The checks run in order and only the first failing one is reported for a
                    // language. A language that fails any check is not added, so later duplicates
                    // are compared only with languages that were accepted. When no
                    // FileLocalizer.Default is set, the language-service check is skipped.
                    if (FileLocalizer.Default != null && !FileLocalizer.Default.HasLanguage(key))
                    {
                        ErrorHandler.handleError(string.Format("A language with Key '{0}' is not defined in the language service. Either the key is wrong, or subdirectory with dict-details is missing from the Dict directory.", language.Key));                        
                    }
                    else if (languages.Any(x => x.Key == language.Key))
                    {
                        ErrorHandler.handleError(string.Format("There are multiple languages with the key: '{0}'", language.Key));
                    }
                    else if (languages.Any(x => x.Title == language.Title))
                    {
                        ErrorHandler.handleError(string.Format("There are multiple languages with the title: '{0}'", language.Title));
                    }
                    else languages.Add(language);
                    #endregion
                });

                // This runs only when the Languages element exists, so an empty Languages element
                // is reported, but a missing one is not.
                if (languages.Count < 1)
                {
                    ErrorHandler.handleError("No languages defined in the Language element. You must define at least 1 language.");
                }
            }

            return languages;
        }

        /// <summary>
        /// Returns null when there is no GeoPositions element. Otherwise each child value is
        /// optional: InitialZoomLevel defaults to 12 and MarkerZoomLimit to 0.
        /// </summary>
        private GeoPositionsInformation ParseGeoPositions(XmlDocument extensionXml)
        {
            GeoPositionsInformation geoPositionsInformation = null;
            var geoPositionsElement = (XmlElement) extensionXml.SelectSingleNode("/x:F2Extension/x:GeoPositions", NSMgr);
            if(geoPositionsElement != null)
            {
                geoPositionsInformation = new GeoPositionsInformation
                {
                    Required = GetBooleanValue(GetOptionalSingleNodeInnerText(extensionXml, "/x:F2Extension/x:GeoPositions/x:Required", "true"), false),
                    InitialZoomLevel = GetOptionalSingleNodeInnerTextInt(extensionXml, "/x:F2Extension/x:GeoPositions/x:InitialZoomLevel") ?? 12,
                    MarkerZoomLimit = GetOptionalSingleNodeInnerTextInt(extensionXml, "/x:F2Extension/x:GeoPositions/x:MarkerZoomLimit") ?? 0
                };
            }
            return geoPositionsInformation;
        }

        /// <summary>
        /// Returns null when there is no Contact element. Otherwise every missing child field
        /// becomes an empty string instead of null.
        /// </summary>
        private ContactInformation ParseContact(XmlDocument extensionXml)
        {
            var contactNode = extensionXml.SelectSingleNode("/x:F2Extension/x:Contact", NSMgr);
            if (contactNode == null)
                return null;

            return new ContactInformation
            {
                FullName = GetOptionalSingleNodeInnerText(contactNode, "x:FullName", ""),
                Department = GetOptionalSingleNodeInnerText(contactNode, "x:Department", ""),
                Address = GetOptionalSingleNodeInnerText(contactNode, "x:Address", ""),
                PostalCode = GetOptionalSingleNodeInnerText(contactNode, "x:PostalCode", ""),
                City = GetOptionalSingleNodeInnerText(contactNode, "x:City", ""),
                EMail = GetOptionalSingleNodeInnerText(contactNode, "x:EMail", ""),
                PhoneNumber = GetOptionalSingleNodeInnerText(contactNode, "x:PhoneNumber", "")
            };
        }

        /// <summary>
        /// Returns null when there is no ContactProperties element. The three named attributes stay
        /// optional, and AdditionalFields gets the Field attribute of every child element.
        /// </summary>
        private ContactPropertiesInformation ParseContactProperties(XmlDocument extensionXml)
        {
            var contactPropertiesNode = (XmlElement) extensionXml.SelectSingleNode("/x:F2Extension/x:ContactProperties", NSMgr);
            if (contactPropertiesNode == null)
                return null;

            return new ContactPropertiesInformation
                {
                    NameField = GetOptionalAttributeValue(contactPropertiesNode, "Name"),
                    EMailField = GetOptionalAttributeValue(contactPropertiesNode, "EMail"),
                    FollowCaseOnlineField = GetOptionalAttributeValue(contactPropertiesNode, "FollowCaseOnline"),
                    AdditionalFields = contactPropertiesNode.HasChildNodes ?
                        contactPropertiesNode.ChildNodes.OfType<XmlElement>().Select(a => a.GetAttribute("Field")).ToArray() :
                        new string[0]
                };
        }

        /// <summary>
        /// Returns null when there is no Web element. Page texts default to empty strings, and
        /// MaxUploadSize stays without a value when it is absent.
        /// </summary>
        private WebInformation ParseWebInformation(XmlDocument extensionXml)
        {
            var webNode = extensionXml.SelectSingleNode("/x:F2Extension/x:Web", NSMgr);
            if (webNode == null) return null;
            return new WebInformation()
            {
                PageTitle = GetOptionalSingleNodeInnerText(webNode, "x:PageTitle", ""),
                PageDescription = GetOptionalSingleNodeInnerText(webNode, "x:PageDescription", ""),
                MaxUploadSize = GetOptionalSingleNodeInnerTextInt(webNode, "x:MaxUploadSize"),
                ThanksPage = ParseThanksPage(webNode.SelectSingleElement("x:ThanksPage", NSMgr))
            };
        }

        /// <summary>
        /// Builds a party reference from an element whose inner text is the party number and whose
        /// optional Organization attribute is the organization party number. The xpath argument is
        /// used only to locate the element in error messages.
        /// </summary>
        private F2Information.PartyAndOrganization CreatePartyAndOrganization(XmlElement partyElement, string xpath)
        {
            if (partyElement == null || partyElement.InnerText == null)
                return null;
            int partyNumber;
            // An empty or non-numeric text such as "12a" is reported. int.TryParse leaves
            // partyNumber at 0 on failure, so if handleException returns, the result carries party
            // number 0.
            if (!int.TryParse(partyElement.InnerText, out partyNumber))
                ErrorHandler.handleException(new ParserException(string.Format("Could not convert '{0}' to integer.", partyElement.InnerText), xpath));

            return new F2Information.PartyAndOrganization
                {
                    PartyNumber = partyNumber,
                    OrganizationPartyNumber = GetOptionalIntAttributeValue(partyElement, "Organization")
                };
        }

        /// <summary>
        /// Convenience overload for a single party element directly under F2. For example, tagName
        /// "Responsible" queries /x:F2Extension/x:F2/x:Responsible.
        /// </summary>
        private F2Information.PartyAndOrganization CreatePartyAndOrganization(XmlDocument extensionXml, string tagName)
        {
            var path = string.Format("/x:F2Extension/x:F2/x:{0}", tagName);
            var partyElement = (XmlElement)extensionXml.SelectSingleNode(path, NSMgr);
            return CreatePartyAndOrganization(partyElement, path);
        }

        /// <summary>
        /// Gathers every setting under the F2 element into one F2Information. Every sub-element is
        /// optional, and missing ones give null, empty collections or false, depending on the
        /// reader used.
        /// </summary>
        private F2Information ParseF2Information(XmlDocument extensionXml)
        {
            
            var planNode = (XmlElement)extensionXml.SelectSingleNode("/x:F2Extension/x:F2/x:JournalPlan", NSMgr);
            // When the JournalPlan element carries a JournalPlan attribute, ActionCode and
            // DisposalCode below are read from that same element. Otherwise they come from the
            // Keywords element, so the two sources never mix.
            var journalPlan = GetOptionalAttributeValue(planNode, "JournalPlan");

            var keywordsNode = (XmlElement)extensionXml.SelectSingleNode("/x:F2Extension/x:F2/x:Keywords", NSMgr);
            var fieldsNode = (XmlElement)extensionXml.SelectSingleNode("/x:F2Extension/x:F2/x:Fields", NSMgr);
            var documentsNode = (XmlElement)extensionXml.SelectSingleNode("/x:F2Extension/x:F2/x:Documents", NSMgr);
            var loginNode = ParseF2RestLogin(extensionXml);
            return new F2Information {
                ResponsibleParty = CreatePartyAndOrganization(extensionXml, "Responsible"),
                ResponsibleCaseParty = CreatePartyAndOrganization(extensionXml, "CaseResponsible"),
                CaseWorkerParties = ParseF2Parties(extensionXml, "CaseWorkers", "CaseWorker"),
                Deadline = GetOptionalSingleNodeInnerTextInt(extensionXml, "/x:F2Extension/x:F2/x:Deadline"),
                JournalPlan = journalPlan,
                ActionCode = journalPlan != null ? GetOptionalAttributeValue(planNode, "ActionCode") : GetOptionalAttributeValue(keywordsNode, "ActionCode"),
                DisposalCode = journalPlan != null ? GetOptionalAttributeValue(planNode, "DisposalCode") : GetOptionalAttributeValue(keywordsNode, "DisposalCode"),
                Keywords = ParseF2Keywords(keywordsNode),
                Fields = ParseF2Fields(fieldsNode),
                TaskGuideKey = GetOptionalSingleNodeInnerText(extensionXml, "/x:F2Extension/x:F2/x:TaskGuideKey"),
                TaskGuideScript = GetOptionalSingleNodeInnerText(extensionXml, "/x:F2Extension/x:F2/x:TaskGuideScript"),
                AccessLevel = GetOptionalSingleNodeInnerText(extensionXml, "/x:F2Extension/x:F2/x:AccessLevel"),
                Journalized = GetOptionalSingleNodeInnerTextBoolWithDefaultValue(extensionXml, "/x:F2Extension/x:F2/x:Journalized", false),
                CaseTitle = GetOptionalSingleNodeInnerText(extensionXml, "/x:F2Extension/x:F2/x:CaseTitle"),
                ReceivedMatterTitle = GetOptionalSingleNodeInnerText(extensionXml, "/x:F2Extension/x:F2/x:ReceivedMatterTitle"),
                Documents = ParseF2Documents(documentsNode),
                F2RestLogin = loginNode,
                ProgressCode = GetOptionalSingleNodeInnerText(extensionXml, "/x:F2Extension/x:F2/x:ProgressCode")
            };
        }

        /// <summary>
        /// Returns null when there is no Login element under F2. Username is required once the
        /// element exists, while Password and Organization are optional.
        /// </summary>
        private F2RestLogin ParseF2RestLogin(XmlDocument extensionXml)
        {
            var loginElement = (XmlElement)extensionXml.SelectSingleNode("/x:F2Extension/x:F2/x:Login", NSMgr);
            if (loginElement == null)
                return null;
            return new F2RestLogin
                {
                    Username = GetRequiredAttributeValue(loginElement, "Username"),
                    Password = GetOptionalAttributeValue(loginElement, "Password"),
                    OrganizationPartyNo = GetOptionalIntAttributeValue(loginElement, "Organization")
                };
        }

        /// <summary>
        /// Collects every tagName child of the named group element under F2, for example every
        /// CaseWorker inside CaseWorkers. A missing group gives an empty list, not null.
        /// </summary>
        private List<F2Information.PartyAndOrganization> ParseF2Parties(XmlDocument extensionXml, string groupTagName, string tagName)
        {
            var path = string.Format("/x:F2Extension/x:F2/x:{0}", groupTagName);
            var groupElement = (XmlElement)extensionXml.SelectSingleNode(path, NSMgr);
            var partyList = new List<F2Information.PartyAndOrganization>();
            if (groupElement == null)
                return partyList;
            foreach (XmlElement element in groupElement.SelectNodes("x:" + tagName, NSMgr))
            {
                // The group path is passed for error messages, so a bad party number is reported
                // against the group element rather than the individual child. Null results are
                // left out of the list.
                var party = CreatePartyAndOrganization(element, path);
                if (party != null)
                    partyList.Add(party);
            }
            return partyList;
        }

        /// <summary>
        /// Returns the inner text of each Keyword child in document order. Duplicates are kept, and
        /// a missing Keywords element gives an empty list.
        /// </summary>
        private List<string> ParseF2Keywords(XmlElement keywordsElement)
        {
            var list = new List<string>();
            if (keywordsElement == null)
                return list;
            foreach (XmlElement element in keywordsElement.SelectNodes("x:Keyword", NSMgr))
            {
                list.Add(element.InnerText);
            }
            return list;
        }

        /// <summary>
        /// Maps each Field's Name attribute to its text. A missing Fields element gives an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> ParseF2Fields(XmlElement fieldsElement)
        {
            var dictionary = new Dictionary<string, string>();
            if (fieldsElement != null)
            {
                foreach (XmlElement element in fieldsElement.SelectNodes("x:Field", NSMgr))
                {
                    string name = GetRequiredAttributeValue(element, "Name");
                    // Only the first child node's Value is used. For a plain text node that is the
                    // text, so <Field Name="a">x</Field> maps a to "x", while an empty Field maps
                    // to "". If the first child is an element, its Value is null.
                    string value = element.ChildNodes.Count > 0 ? element.ChildNodes[0].Value : "";
                    // Dictionary.Add throws when the key already exists, so two Field elements
                    // with the same Name stop parsing with an exception.
                    dictionary.Add(name, value);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Reads an optional party reference at a relative path under element and returns null when
        /// that sub-element is absent. The party number must be an integer, while the Organization
        /// attribute is used only when it parses as one.
        /// </summary>
        private F2InformationParty ParseOptionalPartyReference(XmlElement element, string path)
        {
            XmlElement subelement = (XmlElement) element.SelectSingleNode(path, NSMgr);
            if (subelement == null) return null;
            string partyNo = subelement.InnerText;
            int intPartyNo;
            // Empty or non-numeric text is reported through an ArgumentException that names both
            // the relative path and the parent's location.
            if (!int.TryParse(partyNo, out intPartyNo))
                ErrorHandler.handleException(new ArgumentException(string.Format("Missing or empty party reference {0} in {1}.", path, GetPathTo(element))));
            XmlAttribute organization = subelement.Attributes["Organization"];
            string organizationStr = organization == null ? null : organization.Value;
            int orgPartyNo;
            // int.TryParse returns false for a null string, so a missing Organization attribute
            // and a non-numeric one both give a party without an organization number, and neither
            // is reported.
            if (int.TryParse(organizationStr, out orgPartyNo))
                return new F2InformationParty { PartyNumber = intPartyNo, OrganizationPartyNumber = orgPartyNo };
            else
                return new F2InformationParty { PartyNumber = intPartyNo };
        }

        /// <summary>
        /// Each Document child must carry both Title and TemplateKey. A missing Documents element
        /// gives an empty list.
        /// </summary>
        private List<F2Information.Document> ParseF2Documents(XmlElement documentsElement)
        {
            var list = new List<F2Information.Document>();
            if (documentsElement != null)
            {
                foreach (XmlElement element in documentsElement.SelectNodes("x:Document", NSMgr))
                {
                    F2Information.Document document = new F2Information.Document();
                    document.Title = GetRequiredAttributeValue(element, "Title");
                    document.TemplateKey = GetRequiredAttributeValue(element, "TemplateKey");
                    list.Add(document);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null when there is no Login element. Otherwise validations are checked first,
        /// then the login settings are read with LogoutOnSubmit defaulting to true and
        /// PrefillIdentity to false.
        /// </summary>
        private LoginInformation ParseLoginInformation(XmlDocument extensionXml, IExtensionIdentifierInfo ext)
        {
            LoginInformation loginInformation = null;
            XmlElement loginElement = (XmlElement)extensionXml.SelectSingleNode("/x:F2Extension/x:Login", NSMgr);
            if (loginElement != null)
            {
                // The context text is passed so that messages from the validation check name the
                // Login element as their location.
                CheckValidations(loginElement, ext, "in the Login-element");

                loginInformation =
                    new LoginInformation
                    {
                        IdentityProvider = GetRequiredAttributeValue(loginElement, "IdentityProvider"),
                        Message = GetOptionalSingleNodeInnerText(extensionXml, "/x:F2Extension/x:Login/x:Message", ""),
                        LogoutOnSubmit = GetOptionalBoolAttributeValue(loginElement, "LogoutOnSubmit") ?? true,
                        ExternalValidations = ParseExternalValidations(loginElement, "x:Validations/x:Validation", ext),
                        InlineValidations = ParseInlineValidations(loginElement, ext),
                        PrefillIdentity = GetOptionalBoolAttributeValue(loginElement, "PrefillIdentity") ?? false
                    };
            }

            return loginInformation;
        }

        /// <summary>
        /// Returns null when there is no Signature element. Otherwise only the required
        /// IdentityProvider attribute is read.
        /// </summary>
        private SignatureInformation ParseSignatureInformation(XmlDocument extensionXml)
        {
            SignatureInformation signatureInformation = null;
            XmlElement signatureElement = (XmlElement)extensionXml.SelectSingleNode("/x:F2Extension/x:Signature", NSMgr);
            if (signatureElement != null)
            {
                signatureInformation =
                    new SignatureInformation
                    {
                        IdentityProvider = GetRequiredAttributeValue(signatureElement, "IdentityProvider")
                    };
            }

            return signatureInformation;
        }



        /// <summary>
        /// Reads each product element found at path into a Product. The IsOrdered and Price
        /// attributes are each wrapped in a BasicAction labelled with that attribute's name, so
        /// expressions are handled by BasicAction instead of being parsed here.
        /// </summary>
        private ProductList ParseProducts(XmlDocument extensionXml, string path, SubmissionExtension ext)
        {
            ProductList products = new ProductList();

            ForeachElementInXPath(extensionXml, path, delegate(XmlElement productElement)
            {
                // This runs once per product element, so with no payment set on ext the error is
                // reported again for every product. A document with no products reports nothing.
                if (ext.Payment == null)
                    ErrorHandler.handleError("Extension containing products does not contain payment page.");

                var name = GetRequiredAttributeValue(productElement, "Name");
                var title = GetRequiredAttributeValue(productElement, "Title");
                var description = GetOptionalAttributeValue(productElement, "Description");
                var priceExpression = GetRequiredAttributeValue(productElement, "Price");
                var orderedCondition = GetRequiredAttributeValue(productElement, "IsOrdered");

                // The name check happens after all attributes are read, so a product missing a
                // required attribute is reported for that attribute before its name is checked.
                if (!IdentifierValidation.IdentifierIsValid(name, Constants.MaxIdentifierLength))
                    ErrorHandler.handleException(new ParserException(string.Format("Invalid product name '{0}'. Product names are restricted to certain characters, and a maximum length of {1}.", name, Constants.MaxIdentifierLength)));

                products.Add(new Product
                {
                    Name = name,
                    Title = title,
                    Description = description,
                    Action = new BasicAction(ext, name, orderedCondition, null, "IsOrdered"),
                    PriceAction = new BasicAction(ext, name, priceExpression, null, "Price")
                });
            });
            return products;
        }

        /// <summary>
        /// Returns null when there is no Payment element. PaymentProvider is required, and
        /// CartPageName is optional.
        /// </summary>
        private PaymentInformation ParsePaymentInformation(XmlDocument extensionXml)
        {
            var paymentNode = extensionXml.SelectSingleElement("/x:F2Extension/x:Payment", NSMgr);
            if (paymentNode != null)
            {
                return new PaymentInformation()
                           {
                               PaymentProvider = GetRequiredAttributeValue(paymentNode, "PaymentProvider"),
                               CartPageName = GetOptionalAttributeValue(paymentNode, "CartPageName"),
                               InsertDefaultPage = GetOptionalBoolAttributeValue(paymentNode, "InsertDefaultPage").GetValueOrDefault().ToString(),
                           };
            }
            return null;
        }

        /// <summary>
        /// Unlike most section readers, this one never returns null: the presence of the Reply
        /// element is recorded in IsReply.
        /// </summary>
        private ReplyInformation ParseReply(XmlDocument extensionXml)
        {
            var replyNode = (XmlElement) extensionXml.SelectSingleNode("/x:F2Extension/x:Reply", NSMgr);
            if (replyNode != null)
            {
                return new ReplyInformation
                {
                    IsReply = true,
                    RedirectToNewestReplyKey = GetOptionalBoolAttributeValue(replyNode, "RedirectToNewest") ?? false
                };
            }
            
            // Without a Reply element both flags are false, the same as a Reply element with no
            // RedirectToNewest attribute would give for the redirect flag.
            return new ReplyInformation {IsReply = false, RedirectToNewestReplyKey = false};
        }

        /// <summary>
        /// Reads each validator element at xpath under the given node into an ExternalValidator,
        /// enforcing unique names within this one call and choosing between JWT and plain-text
        /// authorization.
        /// </summary>
        private ExternalValidatorList ParseExternalValidators(XmlNode extensionXml, string xpath)
        {
            var validators = new ExternalValidatorList();

            ForeachElementInXPath(extensionXml, xpath, delegate(XmlElement validatorElement)
            {
                string name = GetRequiredAttributeValue(validatorElement, "Name");
                // The duplicate check only covers validators read so far in this call, so the same
                // name under two different parent elements is not caught here.
                if (validators.Any(v => v.Name == name))
                    ErrorHandler.handleException(new ParserException(string.Format("Duplicate Validator Name: '{0}'.", name), GetPathTo(validatorElement)));

                // Only JSON and Plain are accepted, and a missing or blank Format element gives
                // Plain.
                FormatType format = ParseFormatTypeFromElement(validatorElement, new List<FormatType> {FormatType.JSON, FormatType.Plain}.ToList(), FormatType.Plain);

                Dictionary<string, string> inputs = new Dictionary<string, string>();
                // Input names become dictionary keys, so two Input elements with the same Name
                // make Dictionary.Add throw.
                ForeachElementInXPath(validatorElement, "x:Inputs/x:Input", (inputElement) => inputs.Add(GetRequiredAttributeValue(inputElement, "Name"), inputElement.InnerText));
                ReactionType reaction = ParseReactionTypeFromElement(validatorElement);
                // Url is read with the non-optional reader, unlike Authorization, which defaults
                // to an empty string.
                string url = GetSingleNodeInnerText(validatorElement, "x:Url");
                string oldAuthorization = GetOptionalSingleNodeInnerText(validatorElement, "x:Authorization", "");

                // new authorization handling
                PrivaVia.F2.SelfService.Common.ExternalValidators.ExternalValidator.AuthorizationModeType authMode;
                string receiver = null;
                string sharedSecret = null;
                // Only the first JwtAuthorization element is used when there are several.
                var jwtAuthorizationExpression = validatorElement.SelectNodes("x:Authorization/x:JwtAuthorization", NSMgr).Cast<XmlElement>().FirstOrDefault();
                if (jwtAuthorizationExpression != null)
                {
                    authMode = PrivaVia.F2.SelfService.Common.ExternalValidators.ExternalValidator.AuthorizationModeType.JWT;
                    // In JWT mode both Receiver and Secret are required attributes, and the
                    // Authorization element's own text is not used as the secret.
                    receiver = GetRequiredAttributeValue(jwtAuthorizationExpression, "Receiver");
                    sharedSecret = GetRequiredAttributeValue(jwtAuthorizationExpression, "Secret");
                }
                else
                {
                    // In plain-text mode the receiver stays null.
                    authMode = PrivaVia.F2.SelfService.Common.ExternalValidators.ExternalValidator.AuthorizationModeType.PlainText;
                    // In plain-text mode the secret is the whole inner text of the Authorization
                    // element, or an empty string when that element is absent.
                    sharedSecret = oldAuthorization;
                }

                var externalValidator = new ExternalValidator
                {
                    Name = name,
                    Format = format,
                    Inputs = inputs,
                    Reaction = reaction,
                    Url = url,
                    AuthorizationMode = authMode,
                    Secret = sharedSecret,
                    Receiver = receiver
                };
                validators.Add(externalValidator);
            });
            return validators;
        }

        /// <summary>
        /// Keeps only validations whose Name refers to an external validator that ext knows. Any
        /// other name is skipped here without an error.
        /// </summary>
        private List<ExternalValidation> ParseExternalValidations(XmlElement root, string xpath, IExtensionIdentifierInfo ext)
        {
            var validations = new List<ExternalValidation>();
            ForeachElementInXPath(root, xpath, delegate(XmlElement validationElement)
            {
                var name = GetRequiredAttributeValue(validationElement, "Name");
                if (ext.IsExternalValidator(name))
                {
                    var validation = new ExternalValidation
                    {
                        Name = name
                    };
                    validations.Add(validation);
                }
            });
            return validations;
        }

        /// <summary>
        /// A missing or blank Format element gives defaultType. Otherwise the text must name a
        /// FormatType member that is also in AcceptedTypes.
        /// </summary>
        private FormatType ParseFormatTypeFromElement(XmlElement element, List<FormatType> AcceptedTypes, FormatType defaultType)
        {
            string format_string = GetOptionalSingleNodeInnerText(element, "x:Format", "");
            if (String.IsNullOrWhiteSpace(format_string))
                return defaultType;

            // Enum.Parse is case-sensitive and throws for text that names no member, before the
            // accepted-types check is reached.
            var type = ParseFormatTypeFromString(format_string);
            // This throws directly instead of going through ErrorHandler, so a parsed but
            // unaccepted format always stops parsing.
            if (!AcceptedTypes.Contains(type))
                throw new ParserException(string.Format("Parsed type '{0}', not supported in '{1}'. This is likely caused by an error in F2ExtensionGenerator.xsd", type, AcceptedTypes));

            return type;
            
        }

        private FormatType ParseFormatTypeFromString(string format)
        {
            return (FormatType)Enum.Parse(typeof(FormatType), format);
        }

        private ReactionType ParseReactionTypeFromElement(XmlElement element)
        {
            // Reaction is read with the non-optional reader, and blank text is reported before
            // conversion is attempted.
            string Reaction_string = GetSingleNodeInnerText(element, "x:Reaction");
            if (string.IsNullOrWhiteSpace(Reaction_string))
                ErrorHandler.handleException(new ParserException("Could not read inner text of Reaction element.", GetPathTo(element)));
            
            return ParseReactionTypeFromString(Reaction_string);
        }
    }
}
