/*
 * Base class for task-guide tasks that work with a party. The constructor reads a party task
 * definition. From it, it copies field references for name, contact, address and ID data, the
 * execute-button texts and validations, and preset extra party fields. Extra fields stay in memory
 * until SaveFilesAndRegisterIds serializes them to XML and stores them through an XML database
 * handler, keeping only the returned id. GetExtraFields reverses this lazily and caches the
 * result. Save and Load persist and restore the execute-button validations after the base item,
 * and PopulateDTO copies everything into a party task DTO. ResolvePartyReference returns a party
 * from a given document id, or searches for one with merged CPR/CVR or e-mail values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuidePartyBaseTaskItem", BaseTypeRelationColumn = "TaskGuideTaskItem_Id")]
    public abstract class PartyBaseTask : Task
    {
        #region Properties
        /// <summary>
        /// Navn
        /// </summary>
        public string NameFieldName { get; protected set; }

        /// <summary>
        /// EMail
        /// </summary>
        public string EmailFieldName { get; protected set; }

        /// <summary>
        /// Vejnavn og husnummer
        /// </summary>
        public string Address1FieldName { get; protected set; }

        /// <summary>
        /// Bynavn
        /// </summary>
        public string Address2FieldName { get; protected set; }

        /// <summary>
        /// Postnummer
        /// </summary>
        public string PostalCodeFieldName { get; protected set; }

        /// <summary>
        /// By
        /// </summary>
        public string CityFieldName { get; protected set; }

        /// <summary>
        /// Land
        /// </summary>
        public string CountryCodeFieldName { get; protected set; }

        /// <summary>
        /// Mobil
        /// </summary>
        public string MobilePhoneFieldName { get; protected set; }

        /// <summary>
        /// Telefon
        /// </summary>
        public string PhoneFieldName { get; protected set; }

        /// <summary>
        /// Ekspeditionsnummer
        /// </summary>
        public string LocalNumberFieldName { get; protected set; }

        /// <summary>
        /// Telefax
        /// </summary>
        public string TelefaxFieldName { get; protected set; }

        /// <summary>
        /// Personnummer
        /// </summary>
        public string CPRCVRFieldName { get; protected set; }

        /// <summary>
        /// Enheds-/kartoteksnummer
        /// </summary>
        public string CVRPFieldName { get; protected set; }

        /// <summary>
        /// Id of the stored XML copy of the extra fields. While it is null and nothing is cached,
        /// GetExtraFields returns an empty collection.
        /// </summary>
        public long? ExtraFieldsXmlId { get; protected set; }

        /// <summary>
        /// Fallback text: PopulateDTO uses it for the fired or unfired text whenever that specific
        /// text is null.
        /// </summary>
        public string ExecuteButtonText { get; protected set; }
        public string ExecuteButtonUnfiredText { get; protected set; }
        public string ExecuteButtonFiredText { get; protected set; }

        /// <summary>
        /// Built from the definition in the constructor, or replaced in Load by the stored
        /// validations with the ExecuteButton context.
        /// </summary>
        List<StateValidation> ExecuteButtonValidations { get; set; }

        /// <summary>
        /// Encoded party number reference of the created party location, or null when the
        /// definition has none. It is sent to the DTO as PartyLocationNoFieldName.
        /// </summary>
        public string CreatedPartyLocationPartyNoFieldRefEncoding { get; protected set; }
        #endregion Properties

        #region Privates
        private XmlDBHandler<ExtraPartyFieldsXml> ExtraPartyFieldsXmlHandler;
        /// <summary>
        /// Cache of the extra fields, set by the constructor or by the first successful
        /// GetExtraFields load. While it is null, SaveFilesAndRegisterIds stores nothing.
        /// </summary>
        private ExtraCasePartyTaskFields ExtraFields;
        #endregion Privates
        #region Methods
        /// <summary>
        /// Retrives saved fields.
        /// </summary>
        /// <returns>ExtraCasePartyTaskFields</returns>
        protected ExtraCasePartyTaskFields GetExtraFields()
        {
            // The cache wins over the stored XML, so fields set by the constructor are returned
            // even before they are saved.
            if (ExtraFields != null)
                return ExtraFields;

            // With no stored id, a fresh empty collection is returned without caching it, so the
            // next call checks again.
            if (!ExtraFieldsXmlId.HasValue)
                return (new ExtraCasePartyTaskFields());

            ExtraPartyFieldsXmlHandler = new XmlDBHandler<ExtraPartyFieldsXml>();

            var xml = ExtraPartyFieldsXmlHandler.Get(ExtraFieldsXmlId.Value);
            var xmlString = xml.Content;

            // Empty stored content also yields an uncached empty collection.
            if (string.IsNullOrEmpty(xmlString))
                return (new ExtraCasePartyTaskFields());

            var serializer = new XmlSerializer(typeof(ExtraCasePartyTaskFields));

            ExtraCasePartyTaskFields ecf;
            using (TextReader rdr = new StringReader(xmlString))
            {
                ecf = (ExtraCasePartyTaskFields)serializer.Deserialize(rdr);
            }

            // Caching the deserialized result lets later calls and PopulateDTO reuse the same
            // instance.
            ExtraFields = ecf;
            return ecf;
        }


        #endregion Methods

        #region Overrides
        public override void SaveFilesAndRegisterIds()
        {
            // The base work runs first, even when there are no extra fields to store.
            base.SaveFilesAndRegisterIds();

            // Nothing is stored when extra fields were never set or loaded, and ExtraFieldsXmlId
            // keeps its earlier value.
            if (ExtraFields == null)
                return;

            ExtraPartyFieldsXmlHandler = new XmlDBHandler<ExtraPartyFieldsXml>();

            // Serializes with the same type that GetExtraFields deserializes, so the stored text
            // can be read back.
            var s = new XmlSerializer(typeof(ExtraCasePartyTaskFields));

            string result = "";

            using (var sw = new StringWriter())
            {
                using (var writer = XmlWriter.Create(sw))
                {
                    s.Serialize(writer, ExtraFields);
                    result = sw.ToString();
                }
            }

            // The content and its Base64 MD5 hash go to FindOrCreateXml. The returned id replaces
            // ExtraFieldsXmlId, so a later GetExtraFields can read the XML back.
            ExtraFieldsXmlId = ExtraPartyFieldsXmlHandler.FindOrCreateXml(new XmlDBDetails()
            {
                Content = result,
                Md5 = MD5Base64.CalculateMD5String(result),
            });

        }


        #endregion Overrides

        #region Constructors
        public PartyBaseTask() : base() { }
        public PartyBaseTask(TaskConstructorArgs args)
            : base(args)
        {
            // The definition must be a PartyBaseTaskDefinition, or this cast throws
            // InvalidCastException.
            PartyBaseTaskDefinition d = (PartyBaseTaskDefinition)args.TaskDefinition;
            
            ExtraCasePartyTaskFields ecf = new ExtraCasePartyTaskFields();
            // Copies the PartyField and Value of each defined extra field. A null list gives an
            // empty collection.
            ecf.AddRange((d.ExtraFields ?? Enumerable.Empty<ExtraPartyFieldDefinition>()).Select(ef => new ExtraCasePartyTaskField()
            {
                PartyField = ef.PartyField,
                Value = ef.Value
            }));

            NameFieldName = GetFieldNameOrValue(d.Name);
            EmailFieldName = GetFieldNameOrValue(d.Email);
            // A missing Address passes null to GetFieldNameOrValue for all five address
            // references.
            Address1FieldName = GetFieldNameOrValue(d.Address?.Address1);
            Address2FieldName = GetFieldNameOrValue(d.Address?.Address2);
            PostalCodeFieldName = GetFieldNameOrValue(d.Address?.PostalCode);
            CityFieldName = GetFieldNameOrValue(d.Address?.City);
            CountryCodeFieldName = GetFieldNameOrValue(d.Address?.CountryCode);
            MobilePhoneFieldName = GetFieldNameOrValue(d.MobilePhone);
            PhoneFieldName = GetFieldNameOrValue(d.Phone);
            LocalNumberFieldName = GetFieldNameOrValue(d.LocalNumber);
            TelefaxFieldName = GetFieldNameOrValue(d.Telefax);
            CPRCVRFieldName = GetFieldNameOrValue(d.CPRCVR);
            CVRPFieldName = GetFieldNameOrValue(d.CVRP);

            // With no ExecuteButton in the definition, all three texts stay null.
            ExecuteButtonText = d.ExecuteButton?.Text;
            ExecuteButtonUnfiredText = d.ExecuteButton?.UnfiredText;
            ExecuteButtonFiredText = d.ExecuteButton?.FiredText;
            // Each validation definition becomes a state validation in the ExecuteButton context,
            // and each then registers its externals with this task. No button gives an empty list.
            ExecuteButtonValidations = (d.ExecuteButton?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.ExecuteButton)).ToList();
            ExecuteButtonValidations.ForEach(a => a.RegisterExternals(this));

            // Cached here so SaveFilesAndRegisterIds persists it and GetExtraFields returns it
            // before any save.
            ExtraFields = ecf;
            CreatedPartyLocationPartyNoFieldRefEncoding = d.CreatedPartyLocation?.GetEncodedPartyNo();
        }
        #endregion Constructors

        #region Save/Load
        public override void Save(TaskGuideItem.SaveArgs args)
        {
            base.Save(args);
            // The validations are saved after the base item, through the StateValidators of the
            // save args.
            SaveStateValidations(ExecuteButtonValidations, null, args.StateValidators);
        }
        
        public override void Load(TaskLoadArgs args)
        {
            base.Load(args);
            // Keeps only the loaded validations whose context is ExecuteButton, the same context
            // the constructor gives them.
            ExecuteButtonValidations = args.StateValidations.Where(a => a.Context == StateValidationContextEnum.ExecuteButton).ToList();
        }
        #endregion Save/Load

        #region DTO
        public override void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
        {
            base.PopulateDTO(item, args);
            // The DTO must be a PartyBaseTaskDTO; any other type throws on this cast.
            var i = (PartyBaseTaskDTO)item;
            i.NameFieldName = NameFieldName;
            i.EMailFieldName = EmailFieldName;
            i.Address1FieldName = Address1FieldName;
            i.Address2FieldName = Address2FieldName;
            i.PostalCodeFieldName = PostalCodeFieldName;
            i.CityFieldName = CityFieldName;
            i.CountryCodeFieldName = CountryCodeFieldName;
            i.MobilePhoneFieldName = MobilePhoneFieldName;
            i.PhoneFieldName = PhoneFieldName;
            i.LocalNumberFieldName = LocalNumberFieldName;
            i.TelefaxFieldName = TelefaxFieldName;
            i.CPRCVRFieldName = CPRCVRFieldName;
            i.CVRPFieldName = CVRPFieldName;
            i.PartyLocationNoFieldName = CreatedPartyLocationPartyNoFieldRefEncoding;

            // Falls back to ExecuteButtonText when the specific text is null, then localizes. For
            // example, Text "Send" with no FiredText or UnfiredText gives "Send" for both states.
            i.ExecuteButtonUnfiredText = LocalizeForPopulateDTO(ExecuteButtonUnfiredText ?? ExecuteButtonText, args);
            i.ExecuteButtonFiredText = LocalizeForPopulateDTO(ExecuteButtonFiredText ?? ExecuteButtonText, args);
            i.ExecuteButtonValidations = ExecuteButtonValidations.Select(v => v.CreateDTO()).ToList();
            // On the first call this may read and deserialize the stored XML.
            i.ExtraFields = GetExtraFields();
        }
        #endregion DTO

        /// <summary>
        /// Outcome of the party search. NotFound is also the result when a document id was given
        /// and no search ran. Ambiguous is also the result when there was nothing to search by.
        /// </summary>
        public enum SearchStatusEnum
        {
            Unique,
            NotFound,
            Ambiguous
        }

        /// <summary>
        /// Overload that discards the search status.
        /// </summary>
        protected virtual EsdhParty ResolvePartyReference(int? partyDocId, IReadOnlyDictionary<string, object> fields)
        {
            SearchStatusEnum searchStatus;
            return ResolvePartyReference(partyDocId, fields, out searchStatus);
        }

        protected virtual EsdhParty ResolvePartyReference(int? partyDocId, IReadOnlyDictionary<string, object> fields, out SearchStatusEnum searchStatus)
        {
            // Values are merged from the given fields before the id is checked, even when no
            // search follows.
            string email = FieldRefUtility.GetMergedValue(EmailFieldName, fields);
            string cpr = FieldRefUtility.GetMergedValue(CPRCVRFieldName, fields);
            string cvrp = FieldRefUtility.GetMergedValue(CVRPFieldName, fields);

            // When partyDocId has a value, no search runs and the status stays NotFound.
            searchStatus = SearchStatusEnum.NotFound;
            if (partyDocId == null)
            {
                // Limits the search to active external parties across all memberships, with e-mail
                // matched explicitly.
                EsdhPartySearchArguments args = new EsdhPartySearchArguments()
                {
                    ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.Active,
                    ResultTypes = EsdhPartySearchArguments.ResultObjectType.ExternalParties,
                    MembershipSelection = EsdhPartySearchArguments.UserMembershipSelectionType.All,
                    EmailSearchExplicit = true
                };

                // CPR/CVR takes precedence: when it is set, e-mail is ignored, and CVR-P is only
                // added alongside it.
                if (!string.IsNullOrWhiteSpace(cpr))
                {
                    args.CVR = cpr;
                    if (!string.IsNullOrWhiteSpace(cvrp))
                        args.CVR_P = cvrp;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(email))
                        args.Email = email;
                }

                // The search runs only when one of the criteria was set.
                if (args.CVR != null || args.Email != null)
                {
                    List<EsdhParty> partyList = EsdhPartyHandler.Search(args, 2, CurrentUserInfo);
                    if (partyList != null)
                    {
                        // Only exactly one hit is accepted. More than one is Ambiguous, and an
                        // empty or null list leaves NotFound.
                        if (partyList.Count == 1)
                        {
                            searchStatus = SearchStatusEnum.Unique;
                            // Adopts the single hit's DocId; .Value throws if that hit has none.
                            partyDocId = partyList[0].DocId.Value;
                        }
                        else if (partyList.Count > 1)
                        {
                            searchStatus = SearchStatusEnum.Ambiguous;
                        }
                    }
                }
                else
                {
                    // With neither criterion set, the status is Ambiguous rather than NotFound,
                    // and no party is returned.
                    searchStatus = SearchStatusEnum.Ambiguous;
                }

            }
            
            // A missing, zero or negative id returns null. For example, a given partyDocId of 0
            // returns null without searching, because a search only happens when the id is null.
            return (partyDocId.HasValue && partyDocId.Value > 0 ? EsdhPartyHandler.GetPartyFromPartyRegistry(partyDocId.Value, null, CurrentUserInfo) : null);
        }
    }
}
