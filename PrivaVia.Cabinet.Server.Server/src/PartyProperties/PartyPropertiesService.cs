/*
 * Builds the data for the party properties dialog for external parties, users, organizational
 * units and access groups, and creates or saves external parties from edited values. Reading goes
 * through GetPartyProperties, which loads the dialog definition for the type and walks its tabs,
 * sections and data fields. On the way it drops hidden or empty parts and turns each field name
 * into a field DTO, using either the name-to-type mapping or the special-field switch.
 * GetPartyProperties stores that mapping in an instance property before parsing, so field lookup
 * on this instance depends on that call having run first. Saving checks the type and edit rights,
 * then stores custom values as field data keyed by the party's correlation id. It sends
 * access-limit, username and CPR/CVR args to their own handlers, applies every other arg directly
 * to the party, and then updates the party.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.FieldData;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.Parsing;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.PartyProperties.Parsing;
using PrivaVia.Cabinet.Server.Server.SecurityGroups;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Linq;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.PartyProperties;
using PrivaVia.Product.F2.Common.PartyProperties.Args;
using PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;
using PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;
using PrivaVia.Product.F2.Common.PartyProperties.Specifications;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.PartyProperties
{
    /// <summary>
    /// Each instance creates its own parser, handler and service collaborators. The static user and
    /// organization properties resolve from the object container on every read rather than caching
    /// a result.
    /// </summary>
    public class PartyPropertiesService
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PartyPropertiesService));

        /// <summary>
        /// Resolved again on each access, so it reflects the user context at the moment of the
        /// call.
        /// </summary>
        protected static ICurrentUserInformation CurrentUserInformation => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
        protected static EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        private static IEsdhOrganizationHandler EsdhOrganizationHandler => ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>();
        private      FieldDataHandler                        FieldDataHandler     { get; }
        private      FieldDataService                        FieldDataService     { get; }
        private      PartyDialogsParser                      PartyDialogsParser   { get; }
        private      SecurityGroupService                    SecurityGroupService { get; }
        private      BooleanTextParser                       BooleanTextParser    { get; }
        /// <summary>
        /// Holds the mapping for the type of the most recent GetPartyProperties call.
        /// GetPartyPropertyFieldFromName and GetFieldFromMapping read it, so it must be set before
        /// any field is parsed.
        /// </summary>
        private      Dictionary<string, System.Type> PartyPropertiesMapping { get; set; }

        public PartyPropertiesService()
        {
            PartyDialogsParser =   new PartyDialogsParser();
            FieldDataHandler =     new FieldDataHandler();
            FieldDataService =     new FieldDataService();
            SecurityGroupService = new SecurityGroupService();
            BooleanTextParser =    new BooleanTextParser();
        }

        /// <summary>
        /// Each registry getter fixes the expected party type. A party of another type causes a
        /// ValidationException in ValidatePartyTypeThrows.
        /// </summary>
        public PartyPropertiesDTO GetExternalPartyProperties(GetRegistryExternalPartyPropertiesArgs args)
        {
            return GetRegistryPartyProperties(args, PartyPropertiesType.External);
        }

        public PartyPropertiesDTO GetUserProperties(GetRegistryUserPropertiesArgs args)
        {
            return GetRegistryPartyProperties(args, PartyPropertiesType.User);
        }

        public PartyPropertiesDTO GetOrganizationProperties(GetRegistryOrganizationPropertiesArgs args)
        {
            return GetRegistryPartyProperties(args, PartyPropertiesType.Organization);
        }

        public PartyPropertiesDTO GetAccessGroupProperties(GetRegistryAccessGroupPropertiesArgs args)
        {
            return GetRegistryPartyProperties(args, PartyPropertiesType.AccessGroup);
        }

        /// <summary>
        /// This public path only saves external parties. SavePartyProperties rejects every other
        /// type with a ValidationException.
        /// </summary>
        public EsdhParty SaveExternalPartyProperties(SaveRegistryPartyPropertiesArgs args)
        {
            return SavePartyProperties(args, PartyPropertiesType.External);
        }
        
		/// <summary>
		/// Node getters parse the dialog for a new EsdhParty that has no DocId, so fields carry no
		/// stored values. The CPR tab, custom fields and the ignored field names are skipped for
		/// it.
		/// </summary>
		public Surely<PartyPropertiesDTO> GetNodeExternalPartyProperties() => GetNodePartyProperties(PartyPropertiesType.External);

		public Surely<PartyPropertiesDTO> GetNodeOrganizationProperties() => GetNodePartyProperties(PartyPropertiesType.Organization);

		public Surely<PartyPropertiesDTO> GetNodeUserProperties() => GetNodePartyProperties(PartyPropertiesType.User);

        /// <summary>
        /// A null party makes each field DTO use its parameterless constructor. It also leaves
        /// PartyName and PartyDocId null and gives no CPR tab, because
        /// GetSocialSecurityNumberDetails returns null for it.
        /// </summary>
        public PartyPropertiesDTO GetEmptyExternalPartyProperties()
        {
            return (PartyPropertiesDTO) GetPartyProperties(null, PartyPropertiesType.External, false);
        }

        public PartyPropertiesDTO GetEmptyOrganizationProperties()
        {
            return (PartyPropertiesDTO) GetPartyProperties(null, PartyPropertiesType.Organization, false);
        }

        public PartyPropertiesDTO GetEmptyUserProperties()
        {
            return (PartyPropertiesDTO) GetPartyProperties(null, PartyPropertiesType.User, false);
        }

        /// <summary>
        /// ParentOrgId is required; CreatePartyProperties throws through Condition when it is null.
        /// </summary>
        public EsdhParty CreateRegistryExternalParty(CreatePartyArgs args)
        {
            return CreatePartyProperties(args, PartyPropertiesType.External, args.ParentOrgId);
        }

        /// <summary>
        /// CPR data is fetched first. When that step reports an error message, the result is
        /// returned with PartyProperties left unset. Otherwise the properties are read for the
        /// DocId of the party that came back with the CPR data.
        /// </summary>
        public UpdateExternalPartyFromCPRAndGetPartyPropertiesDTO UpdateExternalPartyFromCPRAndGetPartyProperties(UpdateExternalPartyFromCPRAndGetPartyPropertiesArgs args)
        {
            var ret = new UpdateExternalPartyFromCPRAndGetPartyPropertiesDTO();
            ret.DataFromCPR = EsdhPartyService.GetDataFromCPR(args.GetDataFromCPRArgs);

            // An empty or null ErrorMessage counts as success; any text stops the call before the
            // properties are loaded.
            if (!string.IsNullOrEmpty(ret.DataFromCPR.ErrorMessage)) return ret;

            ret.PartyProperties = GetExternalPartyProperties(new GetRegistryExternalPartyPropertiesArgs()
            {
                PartyDocId = ret.DataFromCPR.Party.DocId.Value
            });

            return ret;
        }
        
        /// <summary>
        /// Returns a fixed single tab with one section and four fields, built in code rather than
        /// from the dialog definitions. No party values are filled in, and the warning field is
        /// always marked as having a protected address.
        /// </summary>
        public PartyPropertiesDTO GetBasicRelationProperties()
        {
            var ret = new PartyPropertiesDTO()
            {
                Tabs = new List<PartyPropertiesTabDTOBase>
                {
                    new PartyPropertiesTabDTO
                    {
                        Header = "General" + PartyPropertiesUtil.TranslationPostFix,
                        Sections = new List<PartyPropertiesSectionDTO>
                        {
                            new PartyPropertiesSectionDTO()
                            {
                                Header = "General" + PartyPropertiesUtil.TranslationPostFix,
                                Fields = new List<PartyPropertyFieldBase>
                                {
                                    new PartyPropertyProtectedAddressWarningDTO
                                    {
                                        Message = "*** User data have not been gathered from CPR registry ***",
                                        HasProtectedAddress = true
                                    },
                                    new PartyPropertyNameFieldDTO(),
                                    new PartyPropertyCustomFieldDTO()
                                    {
                                        Label = "Relation",
                                    },

                                    new PartyPropertyCPRCVRFieldDTO(),
                                }
                            }
                        }
                    }
                }
            };

            return ret;
        }

        /// <summary>
        /// The order of steps matters. The party is fetched and validated first, which throws on
        /// missing access or wrong type. Only then is the read logged and the DTO built, and
        /// finally the edit flag is computed by a separate check on the requested DocId.
        /// </summary>
        private PartyPropertiesDTO GetRegistryPartyProperties(GetRegistryPartyPropertiesArgs args,
                                                              PartyPropertiesType            type)
        {
            Condition.Requires(args).IsNotNull();

            var party = GetAndValidateParty(args.PartyDocId, type);
            
            // Logs a read event for the party, including its CVRCPR value, before the dialog data
            // is built.
            if(party != null) new PartyEventLogHandler().CreateLogEntry(null, party.DocId.Value, PartyEventLogHandler.PartyEventType.GetParty, null, party.CVRCPR);
            
            var ret = (PartyPropertiesDTO) GetPartyProperties(party, type, false);

            // Edit rights are checked against args.PartyDocId and the current user, independently
            // of the visibility and editability attributes in the dialog definition.
            ret.UserCanEditParty = EsdhPartyHandler.CanUserEditParty(args.PartyDocId, CurrentUserInfo);
            return ret;
        }

        /// <summary>
        /// Node parties are marked editable only when the type is External; users and organizations
        /// get false.
        /// </summary>
        private Surely<PartyPropertiesDTO> GetNodePartyProperties(PartyPropertiesType type)
        {
            var ret = GetPartyProperties(new EsdhParty(), type, true);
            ret.Value.UserCanEditParty = type == PartyPropertiesType.External;
            return ret;
        }

        /// <summary>
        /// The mapping must be assigned before ParsePartyDialog runs, because field lookup reads
        /// PartyPropertiesMapping rather than taking it as a parameter.
        /// </summary>
        private Surely<PartyPropertiesDTO> GetPartyProperties(EsdhParty          party,
                                                              PartyPropertiesType type, bool isNodeParty)
        {
            PartyPropertiesMapping = GetPartyPropertiesMapping(type);
            var partyDialog        = PartyDialogsParser.GetPartyDialog(type);
            var ret                = ParsePartyDialog(partyDialog, party, type, isNodeParty);
            return ret;
        }

        /// <summary>
        /// Access groups come from the security group service. All other types go through GetParty,
        /// which turns a missing party into an AccessDeniedException. After that the DocId check
        /// and then the type check run, in that order.
        /// </summary>
        private EsdhParty GetAndValidateParty(int docId, PartyPropertiesType type)
        {
            var party = type == PartyPropertiesType.AccessGroup ? SecurityGroupService.GetSecurityGroupAsEsdhParty(docId) : GetParty(docId, type);

            ValidateDocId(party);
            ValidatePartyTypeThrows(party, type);

            return party;
        }

        /// <summary>
        /// Logs the DocId and the expected type, then throws with the localized failure message
        /// from ValidatePartyType.
        /// </summary>
        private void ValidatePartyTypeThrows(EsdhParty party, PartyPropertiesType type)
        {
            Condition.Requires(party.DocId).IsNotNull();

            var expectedPartyType = ValidatePartyType(party, type);
            if (!expectedPartyType.Can)
            {
                Logger.Error($"The party with DocId '{party.DocId.Value}' did not have the expected type '{type}'.");
                throw new ValidationException(expectedPartyType.Message);
            }
        }

        /// <summary>
        /// A null result and a party without a DocId are both treated as access denied. The logged
        /// message names the current user's staff id, while the user-facing text depends on the
        /// type.
        /// </summary>
        private EsdhParty GetParty(int docId, PartyPropertiesType type)
        {
            var party = GetPartyFromRegistry(docId);

            if (party == null || !party.DocId.HasValue)
            {
                var msg = $"The user with staffId '{CurrentUserInfo.StaffId}' could not retrieve the party of type '{type}' with docId '{docId}'";
                throw new AccessDeniedException(msg, GetMsgForUsers(type), false);
            }

            return party;
        }

        /// <summary>
        /// Loads a node party by its NodePartyId. A null result becomes an AccessDeniedException
        /// with a fixed user-facing message.
        /// </summary>
        private EsdhParty GetNodeParty(long nodePartyId)
        {
            var party = GetNodePartyFromDB(nodePartyId);

            if (party == null)
            {
                var msg = $"The user with staffId '{CurrentUserInfo.StaffId}' could not retrieve the node party with NodePartyId '{nodePartyId}'";
                throw new AccessDeniedException(msg, _("You do not have access to fetch the original version of the party."), false);
            }

            return party;
        }

        /// <summary>
        /// Checks the matching flag on the party for each known type. Any type that is not listed
        /// passes unchecked.
        /// </summary>
        private CanResult ValidatePartyType(EsdhParty party, PartyPropertiesType type)
        {
            switch (type)
            {
                case PartyPropertiesType.External:
                    return party.IsExternal ? CanResult.Success : CanResult.Failure(_("We expected to find an external party, that was not the case."));

                case PartyPropertiesType.User:
                    return party.IsUser ? CanResult.Success : CanResult.Failure(_("We expected to find a user, that was not the case."));

                case PartyPropertiesType.Organization:
                    return party.IsOrganizationalUnit ? CanResult.Success : CanResult.Failure(_("We expected to find a unit, that was not the case."));

                case PartyPropertiesType.AccessGroup:
                    return party.IsAccessGroup ? CanResult.Success : CanResult.Failure(_("We expected to find an access group, that was not the case."));

                default:
                    return CanResult.Success;
            }
        }

        private EsdhParty GetPartyFromRegistry(int docId)
        {
            return EsdhPartyHandler.GetPartyFromPartyRegistry(docId, CurrentUserInfo);
        }

        private EsdhParty GetNodePartyFromDB(long nodePartyId)
        {
            return EsdhPartyHandler.GetNodeParty(nodePartyId, CurrentUserInfo);
        }

        /// <summary>
        /// Chooses the user-facing access-denied text per type, falling back to a generic message
        /// for any other value.
        /// </summary>
        private string GetMsgForUsers(PartyPropertiesType type)
        {
            switch (type)
            {
                case PartyPropertiesType.User:
                    return _("You do not have access to fetch the user.");

                case PartyPropertiesType.Organization:
                    return _("You do not have access to fetch the party.");

                case PartyPropertiesType.External:
                    return _("You do not have access to fetch the external party.");

                case PartyPropertiesType.AccessGroup:
                    return _("You do not have access to fetch the access group.");

                default:
                    return _("Access denied");
            }
        }

        /// <summary>
        /// With a null party, PartyName and PartyDocId are null and IsPrivateParty is false. Tabs
        /// are materialized to a list here, so visibility and field lookups all run during this
        /// call.
        /// </summary>
        private Surely<PartyPropertiesDTO> ParsePartyDialog(PartyDialogDefinition partyDialog,
                                                            EsdhParty              party,
                                                            PartyPropertiesType    type, bool isNodeParty)
        {
            return new PartyPropertiesDTO()
            {
                PartyName     = party?.Name,
                PartyDocId    = party?.DocId,
                PartyCategory = type.ToPartyCategory(),
                IsPrivateParty = party?.IsPrivate ?? false,
                Tabs          = ParseTabs(partyDialog.Tabs, party, type, isNodeParty).ToList()
            }.ToSurely();
        }

        /// <summary>
        /// Tabs are kept in definition order. Each tab's visibility attribute is evaluated against
        /// the party DocId, which may be null.
        /// </summary>
        private IEnumerable<PartyPropertiesTabDTOBase> ParseTabs(List<PartyDialogTabDefinition> tabs,
                                                                 EsdhParty                     party,
                                                                 PartyPropertiesType           type, bool isNodeParty)
        {
            var tabsToRet = new List<PartyPropertiesTabDTOBase>();

            foreach (var tab in tabs)
            {
                if (!BooleanTextParser.ParseAndEvaluateIsVisible(tab.IsVisible, ElementType.Tab, tab.Title, party?.DocId)) continue;

                // The CPR details tab is handled separately from ordinary tabs. It is never shown
                // for node parties.
                if (tab.IsSocialSecurityNumberDetailsTab)
                {
                    if (isNodeParty)
                    {
                        continue;
                    }
                    
                    var detailsTab = GetSocialSecurityNumberDetails(tab, party);
                    // The CPR tab is added only when the party has at least one field-data entry
                    // with the CPR key prefix. A party without such entries, or without a DocId,
                    // gets no CPR tab.
                    if (detailsTab != null && detailsTab.CprFields.Count > 0) tabsToRet.Add(GetSocialSecurityNumberDetails(tab, party));
                    
                    
                }

                else tabsToRet.Add(ParseTab(tab, party, type, isNodeParty));
            }

            return tabsToRet;
        }

        /// <summary>
        /// The header and sections come from the definition. The picture is attached only when the
        /// tab asks for it, and its editability comes from the tab's IsPartyPictureEditable value
        /// converted to an invariant string, or an empty string when that value is null.
        /// </summary>
        private PartyPropertiesTabDTO ParseTab(PartyDialogTabDefinition tab,
                                               EsdhParty                party,
                                               PartyPropertiesType      type, bool isNodeParty)
        {
            var ppTab = new PartyPropertiesTabDTO
            {
                Header   = tab.Title + PartyPropertiesUtil.TranslationPostFix + "{noext}",
                Sections = ParseSections(tab.Sections, party, type, isNodeParty),
            };

            if (tab.ShowPartyPicture)
            {
                ppTab.PartyPictureDTO            = GetPartyPictureDTO(party, type);
                // Through ParseAndEvaluateIsEditable, only User dialogs get a true or false value
                // here; every other type gets null.
                ppTab.PartyPictureDTO.IsEditable = ParseAndEvaluateIsEditable(type, tab.IsPartyPictureEditable?.ToString(CultureInfo.InvariantCulture) ?? String.Empty, ElementType.Tab, tab.Title, party?.DocId);
            }

            return ppTab;
        }

        /// <summary>
        /// The party type text comes from the enum description. A private external party shows
        /// "Private party" instead. A null party yields only the type text, with no name or
        /// initials.
        /// </summary>
        private static PartyPropertiesPictureDTO GetPartyPictureDTO(EsdhParty              party, PartyPropertiesType type)
        {
            if (party == null)
                return new PartyPropertiesPictureDTO()
                {
                    PartyType = EnumLocalizer.GetEnumDescription(type)
                };
            return new PartyPropertiesPictureDTO()
            {
                PartyName     = party.Name,
                PartyType     = type != PartyPropertiesType.External || !party.IsPrivate ? EnumLocalizer.GetEnumDescription(type) : "Private party",
                PartyInitials = party.Initials
            };
        }

        /// <summary>
        /// Sections whose fields were all filtered out are dropped. Hiding every field in a section
        /// therefore hides the section too.
        /// </summary>
        private List<PartyPropertiesSectionDTO> ParseSections(List<PartyDialogSectionDefinition> sections,
                                                              EsdhParty                          party,
                                                              PartyPropertiesType                type, bool isNodeParty)
        {
            var sectionsToRet = new List<PartyPropertiesSectionDTO>();

            foreach (var section in sections)
            {
                var parsedSection = ParseSection(section, party, type, isNodeParty);
                if (parsedSection.Fields.None()) continue;

                sectionsToRet.Add(parsedSection);
            }

            return sectionsToRet;
        }

        /// <summary>
        /// A tooltip is set only when InfoButtonMessage is not null or empty, and it uses the same
        /// suffixes as the header.
        /// </summary>
        private PartyPropertiesSectionDTO ParseSection(PartyDialogSectionDefinition section,
                                                       EsdhParty                    party,
                                                       PartyPropertiesType          type, bool isNodeParty)
        {
            var sectionToRet = new PartyPropertiesSectionDTO
            {
                Header = section.Title + PartyPropertiesUtil.TranslationPostFix + "{noext}",
                Fields = ParseFields(section.DataFields, party, type, isNodeParty)
            };

            if (!string.IsNullOrEmpty(section.InfoButtonMessage))
                sectionToRet.Tooltip = section.InfoButtonMessage + PartyPropertiesUtil.TranslationPostFix + "{noext}";

            return sectionToRet;
        }

        /// <summary>
        /// Each data field is checked for visibility first and then split into custom or standard.
        /// Node parties skip custom fields and the ignored names. Fields that cannot be mapped come
        /// back null and are skipped; every kept field then gets its editability evaluated.
        /// </summary>
        private List<PartyPropertyFieldBase> ParseFields(List<PartyDialogDataFieldDefinition> dataFields, EsdhParty party,
                                                         PartyPropertiesType                  type, bool isNodeParty)
        {
            var fieldsToRet = new List<PartyPropertyFieldBase>();

            foreach (var dataField in dataFields)
            {
                if (!BooleanTextParser.ParseAndEvaluateIsVisible(dataField.IsVisible, ElementType.DataField, dataField.Name, party?.DocId)) 
                    continue;

                PartyPropertyFieldBase propertyField = null;
                if (dataField.IsCustom)
                {
                    if (isNodeParty)
                    {
                        continue;
                    }
                    
                    propertyField = GetCustomPropertyFieldFromName(dataField.Name, party);
                }
                else
                {
                    // A field is ignored for node parties if its name is in any of the three
                    // ignore lists, whatever the dialog type.
                    if(isNodeParty && FieldNameShouldBeIgnoredForNodeParty(dataField.Name)){
                        continue;
                    }

                    propertyField = GetPartyPropertyFieldFromName(dataField.Name, party);
                }

                if (propertyField == null)
                    continue;

                // For any type other than User, this sets IsEditable to null.
                propertyField.IsEditable = ParseAndEvaluateIsEditable(type, dataField.IsEditable, ElementType.DataField, dataField.Name, party?.DocId);
                fieldsToRet.Add(propertyField);
            }

            return fieldsToRet;
        }

        /// <summary>
        /// Evaluates the isEditable attribute text only when the subject is a user. Every other
        /// subject returns null without parsing the text.
        /// </summary>
        public bool? ParseAndEvaluateIsEditable(PartyPropertiesType propertiesSubject, string isEditable, ElementType type, string fieldName, int? partyDocId)
        {
            return propertiesSubject == PartyPropertiesType.User ? BooleanTextParser.ParseAndEvaluateBooleanAttribute(isEditable, "isEditable", type, fieldName, false, false, partyDocId) : (bool?)null;
        }

        /// <summary>
        /// The label is built from the key with suffixes, and the key is kept so the value can be
        /// saved back later. The value is read only when a party exists.
        /// </summary>
        private PartyPropertyFieldBase GetCustomPropertyFieldFromName(string key, EsdhParty party)
        {
            var toRet = new PartyPropertyCustomFieldDTO
            {
                Label = key + PartyPropertiesUtil.TranslationPostFix + "{noext}",
                Key   = key,
            };

            if (party != null)
                toRet.Value = GetCustomValue(key, party)?.Value;

            return toRet;
        }

        /// <summary>
        /// A party without a DocId has no correlation id, so the custom value stays null.
        /// </summary>
        private FieldData.FieldData GetCustomValue(string key, EsdhParty party)
        {
            if (!party.DocId.HasValue)
                return null;

            var correlationId = GetCorrelationId(party.DocId.Value);

            return FieldDataHandler.GetFromCorrelationId(correlationId, key);
        }

        /// <summary>
        /// Reads and saves of field data share this key format; for example, docId 42 gives
        /// "Party-42".
        /// </summary>
        private string GetCorrelationId(int docId)
        {
            return $"Party-{docId}";
        }

        /// <summary>
        /// Names are matched in lower case, so "Email" and "email" both map to
        /// PartyPropertyEmailFieldDTO. The mapping is tried before the special fields.
        /// </summary>
        private PartyPropertyFieldBase GetPartyPropertyFieldFromName(string name, EsdhParty party)
        {
            var lowerCaseName = name.ToLower();

            if (PartyPropertiesMapping.ContainsKey(lowerCaseName))
                return GetFieldFromMapping(lowerCaseName, party);

            var specialField = GetSpecialField(lowerCaseName, party);
            if (specialField != null)
                return specialField;

            // Ignoring data fields which cannot be mapped - maybe a lot other field have been removed but the 
            // dialog file has not yet been updated, no need for hard failure on this.
            Logger.Warn($"The data field with the name (lower cased) '{lowerCaseName}' could not be mapped, it will be ignored.");
            return null;
        }

        /// <summary>
        /// The field DTO type is created by reflection: with the party as constructor argument when
        /// one exists, or with no argument otherwise. Each mapped type therefore needs both
        /// constructors, or Activator throws at runtime.
        /// </summary>
        private PartyPropertyFieldBase GetFieldFromMapping(string lowerCaseName, EsdhParty party)
        {
            var type = PartyPropertiesMapping[lowerCaseName];

            if (party == null)
                return (PartyPropertyFieldBase) System.Activator.CreateInstance(type);

            return (PartyPropertyFieldBase) System.Activator.CreateInstance(type, party);
        }

        /// <summary>
        /// These field names need lookups beyond the party object itself, such as another party,
        /// the organization path or the employee record.
        /// </summary>
        private PartyPropertyFieldBase GetSpecialField(string lowerCaseName, EsdhParty party)
        {
            switch (lowerCaseName)
            {
                case "replacedby":       return GetReplacedByField(party);
                case "location":         return GetLocationField(party);
                case "username":         return GetUsernameField(party);
                case "accesslimited":    return GetAccessLimitedField(party);
                case "organizationtype": return GetOrganizationTypeField(party);
                default:                 return null;
            }
        }

        /// <summary>
        /// When the party has a replacement, that party is loaded from the registry so its
        /// DisplayTitle can be shown. If it cannot be found, the call fails with a
        /// MissingResourceException. Without a replacement, the title passed on is null.
        /// </summary>
        private PartyPropertyFieldBase GetReplacedByField(EsdhParty party)
        {
            if (party == null)
                return new PartyPropertyReplacedByFieldDTO();

            EsdhParty parentReplacedByParty = null;
            if (party.DocReplacedByDocId.HasValue)
            {
                parentReplacedByParty = GetPartyFromRegistry(party.DocReplacedByDocId.Value);
                if (parentReplacedByParty == null)
                {
                    Logger.Error($"Could not find the suplied 'replaced by' party with DocId: '{party.DocReplacedByDocId.Value}'");
                    throw new MissingResourceException(_("We could not find the suplied 'replaced by' party."));
                }
            }

            return new PartyPropertyReplacedByFieldDTO(party, parentReplacedByParty?.DisplayTitle);
        }

        /// <summary>
        /// Location is the list of titles on the path to the organization, joined with "/". For
        /// example, the titles "A" and "B" give "A/B".
        /// </summary>
        private PartyPropertyFieldBase GetLocationField(EsdhParty party)
        {
            if (party?.DocId == null)
                return new PartyPropertyLocationFieldDTO();

            ValidateDocId(party);

            var list = EsdhPartyHandler.GetTitlesForPathToOrganization(party.DocId.Value, false, CurrentUserInfo);
            var location = string.Join("/", list);

            return new PartyPropertyLocationFieldDTO(location);
        }

        /// <summary>
        /// The username comes from the employee record, found through the staff id for the party's
        /// DocId, not from the party itself.
        /// </summary>
        private PartyPropertyFieldBase GetUsernameField(EsdhParty party)
        {
            if (party?.DocId == null)
                return new PartyPropertyUsernameFieldDTO();

            ValidateDocId(party);

            var employee = GetEmployee(party.DocId.Value);

            return new PartyPropertyUsernameFieldDTO(employee.Login);
        }

        /// <summary>
        /// The access-limit flag also comes from the employee record. A missing employee throws in
        /// GetEmployee.
        /// </summary>
        private PartyPropertyFieldBase GetAccessLimitedField(EsdhParty party)
        {
            if (party?.DocId == null)
                return new PartyPropertyAccessLimitedFieldDTO();

            ValidateDocId(party);

            var employee = GetEmployee(party.DocId.Value);

            return new PartyPropertyAccessLimitedFieldDTO(employee.LimitedUserAccess);
        }

        /// <summary>
        /// With a null party this returns an empty organization-type field; otherwise the field is
        /// built from the party.
        /// </summary>
        private PartyPropertyFieldBase GetOrganizationTypeField(EsdhParty party)
        {
            if (party == null)
                return new PartyPropertyOrganizationTypeObjectFieldDTO();

            return new PartyPropertyOrganizationTypeObjectFieldDTO(party);
        }

        /// <summary>
        /// Reads all field-data strings for the party's correlation id and keeps the entries whose
        /// key starts with the CPR prefix. The prefix is removed from the key to form the label.
        /// For example, the prefix followed by "Address" gives the label "Address{noext}". Replace
        /// removes every occurrence of the prefix text in the key, not only the leading one.
        /// </summary>
        private PartyPropertiesCprTabDTO GetSocialSecurityNumberDetails(PartyDialogTabDefinition tab, EsdhParty party)
        {
            if (party == null || !party.DocId.HasValue)
                return null;
            
            Dictionary<string, string> cprFields =
                FieldDataService.GetFromCorrelationIdAsStrings(GetCorrelationId(party.DocId.Value), null);
            
            List<CprFieldTuple> cprTuples = new List<CprFieldTuple>();
            foreach (var cpr in cprFields)
            {
                if (cpr.Key.StartsWith(PartyAppSettings.FieldDataCPRKeyPrefix))
                    cprTuples.Add(new CprFieldTuple(cpr.Key.Replace(PartyAppSettings.FieldDataCPRKeyPrefix, string.Empty) + "{noext}", cpr.Value));
            }

            PartyPropertiesCprTabDTO tabToRet = new PartyPropertiesCprTabDTO()
            {
                Header = tab.Title + PartyPropertiesUtil.TranslationPostFix + "{noext}", CprFields = cprTuples
            };
            
            return tabToRet;
        }

        /// <summary>
        /// Resolves the staff id from the DocId and then loads the employee. A null employee is
        /// logged with both ids and raised as a MissingResourceException.
        /// </summary>
        private Employee GetEmployee(int docId)
        {
            var staffId = UserHandler.GetStaffId(docId);

            var employee = EmployeeHandler.GetEmployee(staffId);
            if (employee == null)
            {
                Logger.Error($"We could not retrieve the employee using Staffid: '{staffId}', which we got from this DocId: '{docId}'.");
                throw new MissingResourceException(_("We could not retrieve the employee."));
            }

            return employee;
        }

        /// <summary>
        /// Throws a MissingResourceException, after logging the party name, when the party has no
        /// DocId.
        /// </summary>
        private void ValidateDocId(EsdhParty party)
        {
            if (!party.DocId.HasValue)
            {
                Logger.Error($"The party with Name: '{party.Name}' did not have a DocId.");
                throw new MissingResourceException(_("The retrieved party is missing an id."));
            }
        }

        /// <summary>
        /// Gets a mapping from lower cases names of data fields to types of Properties.
        /// </summary>
        public static Dictionary<string, System.Type> GetPartyPropertiesMapping(PartyPropertiesType type)
        {
            // Keys are lower case so they match GetPartyPropertyFieldFromName. The "cvrcpr" and
            // "synchronizationkey" entries depend on the type: users get the user CPR field, and
            // organizations and access groups get the organization synchronization key.
            var toRet = new Dictionary<string, System.Type>
            {
                ["name"]                                                = typeof(PartyPropertyNameFieldDTO),
                ["email"]                                               = typeof(PartyPropertyEmailFieldDTO),
                ["domainowner"]                                         = typeof(PartyPropertyDomainOwnerFieldDTO),
                ["cvrcpr"]                                              = type == PartyPropertiesType.User ? typeof(PartyPropertyUserCprFieldDTO) : typeof(PartyPropertyCPRCVRFieldDTO),
                ["cvr_p"]                                               = typeof(PartyPropertyCVRPFieldDTO),
                ["partynumber"]                                         = typeof(PartyPropertyPartyNumberFieldDTO),
                ["synchronizationkey"]                                  = type == PartyPropertiesType.Organization || type == PartyPropertiesType.AccessGroup ? typeof(PartyPropertyOrganizationSynchronizationKeyFieldDTO) : typeof(PartyPropertyPartySynchronizationKeyFieldDTO),
                ["phone"]                                               = typeof(PartyPropertyPhoneFieldDTO),
                ["privatephone"]                                        = typeof(PartyPropertyPrivatePhoneFieldDTO),
                ["mobilephone"]                                         = typeof(PartyPropertyMobilePhoneFieldDTO),
                ["web"]                                                 = typeof(PartyPropertyWebFieldDTO),
                ["localnumber"]                                         = typeof(PartyPropertyLocalNumberFieldDTO),
                ["telefax"]                                             = typeof(PartyPropertyTelefaxFieldDTO),
                ["contactperson"]                                       = typeof(PartyPropertyContactPersonFieldDTO),
                ["postagegroup"]                                        = typeof(PartyPropertyPostageGroupFieldDTO),
                ["address1"]                                            = typeof(PartyPropertyAddress1FieldDTO),
                ["address2"]                                            = typeof(PartyPropertyAddress2FieldDTO),
                ["postalcode"]                                          = typeof(PartyPropertyPostalCodeFieldDTO),
                ["city"]                                                = typeof(PartyPropertyCityFieldDTO),
                ["countrycode"]                                         = typeof(PartyPropertyCountryCodeFieldDTO),
                ["protectedaddress"]                                    = typeof(PartyPropertyProtectedAddressWarningDTO),
                ["initials"]                                            = typeof(PartyPropertyInitialsFieldDTO),
                ["jobtitle"]                                            = typeof(PartyPropertyJobTitleFieldDTO),
                ["mailserveraccount"]                                   = typeof(PartyPropertyMailServerAccountIdFieldDTO),
                ["mailserveraddress"]                                   = typeof(PartyPropertyMailServerAddressFieldDTO),
                ["fetchemail"]                                          = typeof(PartyPropertyCheckEmailFieldDTO),
                ["receiveemailexternally"]                              = typeof(PartyPropertyAlwaysUseMailboxFieldDTO),
                ["showunreadcountfororganizationinbox"]                 = typeof(PartyPropertyNoUnreadSyncFieldDTO),
                ["externalinfoemail"]                                   = typeof(PartyPropertyExternalInfoEmailFieldDTO),
                ["activestatus"]                                        = typeof(PartyPropertyActiveStatusFieldDTO),
            };

            // A new LicenseService is created on every call. The two access-restriction fields are
            // added only when that license is present; otherwise those names fall through to the
            // special fields and are dropped.
            if (new LicenseService().LicenseInformation.AccessLimitationOnPartiesLicensed)
            {
                toRet["accessrestrictedtoorganizationwarning"]          = typeof(PartyPropertyAccessLimitedWarningDTO);
                toRet["accessrestrictedtoorganization"]                 = typeof(PartyPropertyAccessRestrictedToUnitFieldDTO);
            }
            else
                Logger.Debug("Access limitation on parties are not licensed, the relevant fields will be omitted from the party properties dialog.");

            return toRet;
        }

        /// <summary>
        /// The order of steps matters. Args and DocId are checked, the type must be External, edit
        /// permission is checked, and the party is loaded and validated. Only then is it populated,
        /// updated, and loaded again.
        /// </summary>
        private EsdhParty SavePartyProperties(SavePartyPropertiesArgs args, PartyPropertiesType type, int? parentOrgId = null)
        {
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.PartyDocId).IsNotNull();
            if (type != PartyPropertiesType.External)
                throw new ValidationException(_("Only parties of type 'External' can be saved."));
            // The permission check runs before the party is fetched, so a user without edit rights
            // never reaches the population step.
            if(!EsdhPartyHandler.CanUserEditParty(args.PartyDocId.Value, CurrentUserInfo))
                throw new AccessDeniedException("You do not have permission to alter the party.");
            var party = GetAndValidateParty(args.PartyDocId.Value, type);

            PopulatePartyAndHandleSpecialFieldsFromArgs(party, args.Args, args.CustomArgs, args.DuplicateCPRConfirmed);
            // Custom field values and employee changes are already stored by the population step
            // before this update runs.
            SaveParty(party);

            // to update all remotes we reload the party after saving
            return GetParty(args.PartyDocId.Value, type);
        }
        
        /// <summary>
        /// The party is created under the parent organization with the external party type before
        /// any values are applied. Custom fields and special handlers use party.DocId.Value, so
        /// they need the DocId that creation assigns.
        /// </summary>
        private EsdhParty CreatePartyProperties(SavePartyPropertiesArgs args, PartyPropertiesType type, int? parentOrgId = null)
        {
            Condition.Requires(args).IsNotNull();
            Condition.Requires(parentOrgId).IsNotNull();

            var party = new EsdhParty {OrganizationType = OrganizationTypeHandler.GetExternalPartyTypeName()};
            party = CreateParty(party, parentOrgId.Value);
            // A created party without a DocId stops here, before any field data or employee
            // records are written.
            ValidateDocId(party);

            PopulatePartyAndHandleSpecialFieldsFromArgs(party, args.Args, args.CustomArgs, args.DuplicateCPRConfirmed);
            SaveParty(party);

            return party;
        }

        /// <summary>
        /// Custom args are saved straight away as field data through FieldDataHandler. The other
        /// args are then either handled as special fields or set on the party. The party must have
        /// a DocId. If a later step throws, such as the CPR confirmation, the custom values that
        /// were saved earlier remain stored.
        /// </summary>
        public void PopulatePartyAndHandleSpecialFieldsFromArgs(EsdhParty party, IEnumerable<PartyPropertyArgBase> args, IEnumerable<PartyPropertyCustomFieldArg> customArgs, bool duplicateCPRConfirmed)
        {
            foreach (var arg in customArgs)
                HandleCustomField(arg, party.DocId.Value);

            foreach (var arg in args)
                if (!HandledSpecialField(party, arg, duplicateCPRConfirmed))
                    arg.SetPropertyOn(party);
        }

        private void HandleCustomField(PartyPropertyCustomFieldArg arg, int docId)
        {
            var correlationId = GetCorrelationId(docId);
            var fieldData = new FieldData.FieldData(correlationId, arg.Key, arg.Value);

            FieldDataHandler.Save(fieldData);
        }

        /// <summary>
        /// Returns true when the arg was fully handled here, so that the caller does not also apply
        /// it to the party through SetPropertyOn.
        /// </summary>
        private bool HandledSpecialField(EsdhParty party, PartyPropertyArgBase partyPropertyArg, bool duplicateCPRConfirmed)
        {
            if (partyPropertyArg is PartyPropertyAccessLimitedArg accessLimitedArg)
            {
                HandleAccessLimitedField(party.DocId.Value, accessLimitedArg);
                return true;
            }

            if (partyPropertyArg is PartyPropertyUsernameArg usernameArg)
            {
                HandleUsernameField(party.DocId.Value, usernameArg);
                return true;
            }

            if (partyPropertyArg is PartyPropertyCPRCVRArg cprCvrArg)
            {
                HandleCPRCVR(party, cprCvrArg, duplicateCPRConfirmed);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Changes and saves the employee record directly, separately from the party update in
        /// SaveParty.
        /// </summary>
        private void HandleAccessLimitedField(int docId, PartyPropertyAccessLimitedArg arg)
        {
            var employee = GetEmployee(docId);

            employee.LimitedUserAccess = arg.Value;

            SaveEmployee(employee);
        }

        /// <summary>
        /// Loads the employee for the party, sets Login to the new value and saves the employee
        /// straight away.
        /// </summary>
        private void HandleUsernameField(int docId, PartyPropertyUsernameArg usernameArg)
        {
            var employee = GetEmployee(docId);

            employee.Login = usernameArg.Value;

            SaveEmployee(employee);
        }

        /// <summary>
        /// Unchanged values return at once. For a new value that another party already has, the
        /// call throws a UserConfirmationException unless the caller has already confirmed the
        /// duplicate. The client can then resend the request with DuplicateCPRConfirmed set.
        /// </summary>
        private void HandleCPRCVR(EsdhParty originalParty, PartyPropertyCPRCVRArg cprCvrArg, bool duplicateCPRConfirmed)
        {
            if (originalParty.CVRCPR == cprCvrArg.Value)
                return;

            if(string.IsNullOrWhiteSpace(cprCvrArg.Value)) 
                originalParty.CVRCPR = cprCvrArg.Value;
            
            if (EsdhPartyHandler.ExitsPartyWithCVRCPR(cprCvrArg.Value, null, CurrentUserInfo) && !duplicateCPRConfirmed)
                throw new UserConfirmationException(_("Another party already has the given CPR/CVR number. Are you sure you want to continue? The result will be, that different parties will have the same CPR/CVR number."),
                                                    _("A party already exists with this CPR/CVR number"));

            // Reached only when there is no duplicate or the duplicate has been confirmed.
            originalParty.CVRCPR = cprCvrArg.Value;
        }

        /// <summary>
        /// Creates the party under the given parent organization for the current user and returns
        /// the party that the organization handler gives back.
        /// </summary>
        private EsdhParty CreateParty(EsdhParty party, int parentOrgId)
        {
            // The CVRCPR is set only afterwards, during population, where HandleCPRCVR applies its
            // own duplicate rule.
            return EsdhOrganizationHandler.Create(parentOrgId, party, CurrentUserInfo);
        }

        /// <summary>
        /// Writes the party through the organization handler for the current user.
        /// </summary>
        private void SaveParty(EsdhParty party)
        {
            EsdhOrganizationHandler.Update(party, CurrentUserInfo);
        }

        private void SaveEmployee(Employee employee)
        {
            EmployeeHandler.Update(employee);
        }

        /// <summary>
        /// The name is lowercased before it is checked against the user, external party and
        /// organization ignore lists.
        /// </summary>
        private static bool FieldNameShouldBeIgnoredForNodeParty(string fieldName){
            return PartyPropertiesFieldNames.IgnoredFieldsForNodePartyUser.Contains(fieldName.ToLower()) || PartyPropertiesFieldNames.IgnoredFieldsForNodePartyExternalParty.Contains(fieldName.ToLower()) || PartyPropertiesFieldNames.IgnoredFieldsForNodePartyOrganizations.Contains(fieldName.ToLower());
        }
    }
}
