namespace PrivaVia.Cabinet.Server.Server.CaseHelpAdm
{
    using PrivaVia.Database.Generic;
    using PrivaVia.DBAppSettings;

    using CaseHelpAdmDTO = PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.CaseHelpAdmDTO;

    /// <summary>
    /// Data object that represents the global configuration of the case help functionality
    /// </summary>
    [Relation("CaseHelpAdm")]
    public class CaseHelpAdm : ICustomDBAppSettingValueType
    {
        /// <summary>
        /// Key of the table row in the database.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        #region General

        /// <summary>
        /// If a new dossier is created, case help should immediately be enabled for it if this is true.
        /// </summary>
        public bool General_NewDossiersHaveCaseHelpEnabled { get; set; }

        #endregion

        #region EHJ02

        /// <summary>
        /// Is SetResponsible enabled in EHJ02.
        /// </summary>
        public bool NewCase_SetResponsibleEnabled { get; set; }

        /// <summary>
        /// Trigger if confirmed, what value does the EHJ02 case waiting for approval field get.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.SetResponsibleValue NewCase_SetResponsibleValue { get; set; }

        /// <summary>
        /// Check for duplicate case title in EHJ02.
        /// </summary>
        public bool NewCase_DuplicateTitleCheckEnabled { get; set; }

        #endregion

        #region EHF23

        /// <summary>
        /// Is SetResponsible enabled in EHF23.
        /// </summary>
        public bool EditDossier_SetResponsibleEnabled { get; set; }

        /// <summary>
        /// Mode of SetResponsible in EHF23.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.SetResponsibleMode EditDossier_SetResponsibleMode { get; set; }

        #endregion

        #region EHF07

        /// <summary>
        /// Is SetResponsible enabled in EHF07.
        /// </summary>
        public bool EditCase_SetResponsibleEnabled { get; set; }

        /// <summary>
        /// Mode of SetResponsible in EHF07.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.SetResponsibleMode EditCase_SetResponsibleMode { get; set; }

        #endregion

        #region SaveDossier

        /// <summary>
        /// Is Archive enabled for SaveDossier.
        /// </summary>
        public bool SaveDossier_ArchiveEnabled { get; set; }

        /// <summary>
        /// ActionType of Archive for SaveDossier.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SaveDossier_ArchiveActionType { get; set; }

        /// <summary>
        /// Set letter day to today, when archived.
        /// </summary>
        public bool SaveDossier_ArchiveSetLetterDayToToday { get; set; }

        /// <summary>
        /// Is SuggestAssignToCase enabled for SaveDossier.
        /// </summary>
        public bool SaveDossier_SuggestAssignToCaseEnabled { get; set; }

        /// <summary>
        /// SuggestAssignToCase only if archived or to be archived for SaveDossier.
        /// </summary>
        public bool SaveDossier_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived { get; set; }

        /// <summary>
        /// SuggestAssignToCase require confirmation for SaveDossier.
        /// </summary>
        public bool SaveDossier_SuggestAssignToCaseRequireConfirmation { get; set; }

        /// <summary>
        /// Is ExpandAccessType enabled for SaveDossier.
        /// </summary>
        public bool SaveDossier_ExpandAccessTypeEnabled { get; set; }

        /// <summary>
        /// ActionType of ExpandAccessType for SaveDossier.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SaveDossier_ExpandAccessTypeActionType { get; set; }

        /// <summary>
        /// ExpandAccessType value for SaveDossier.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.ExpandAccessTypeValue SaveDossier_ExpandAccessTypeValue { get; set; }

        #endregion

        #region SaveInboundDossier

        /// <summary>
        /// Is Archive enabled for SaveInboundDossier.
        /// </summary>
        public bool SaveInboundDossier_ArchiveEnabled { get; set; }

        /// <summary>
        /// ActionType of Archive for SaveInboundDossier.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SaveInboundDossier_ArchiveActionType { get; set; }

        /// <summary>
        /// Is SuggestAssignToCase enabled for SaveInboundDossier.
        /// </summary>
        public bool SaveInboundDossier_SuggestAssignToCaseEnabled { get; set; }

        /// <summary>
        /// SuggestAssignToCase only if archived or to be archived for SaveInboundDossier.
        /// </summary>
        public bool SaveInboundDossier_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived { get; set; }

        /// <summary>
        /// SuggestAssignToCase require confirmation for SaveInboundDossier.
        /// </summary>
        public bool SaveInboundDossier_SuggestAssignToCaseRequireConfirmation { get; set; }

        /// <summary>
        /// Is ExpandAccessType enabled for SaveInboundDossier.
        /// </summary>
        public bool SaveInboundDossier_ExpandAccessTypeEnabled { get; set; }

        /// <summary>
        /// ActionType of ExpandAccessType for SaveInboundDossier.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SaveInboundDossier_ExpandAccessTypeActionType { get; set; }

        /// <summary>
        /// ExpandAccessType value for SaveInboundDossier.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.ExpandAccessTypeValue SaveInboundDossier_ExpandAccessTypeValue { get; set; }

        #endregion

        #region SendDossierToOwnUnit

        /// <summary>
        /// Is Archive enabled for SendDossierToOwnUnit.
        /// </summary>
        public bool SendDossierToOwnUnit_ArchiveEnabled { get; set; }

        /// <summary>
        /// ActionType of Archive for SendDossierToOwnUnit.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SendDossierToOwnUnit_ArchiveActionType { get; set; }

        /// <summary>
        /// Is SuggestAssignToCase enabled for SendDossierToOwnUnit.
        /// </summary>
        public bool SendDossierToOwnUnit_SuggestAssignToCaseEnabled { get; set; }

        /// <summary>
        /// SuggestAssignToCase only if archived or to be archived for SendDossierToOwnUnit.
        /// </summary>
        public bool SendDossierToOwnUnit_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived { get; set; }

        /// <summary>
        /// SuggestAssignToCase require confirmation for SendDossierToOwnUnit.
        /// </summary>
        public bool SendDossierToOwnUnit_SuggestAssignToCaseRequireConfirmation { get; set; }

        /// <summary>
        /// Is ExpandAccessType enabled for SendDossierToOwnUnit.
        /// </summary>
        public bool SendDossierToOwnUnit_ExpandAccessTypeEnabled { get; set; }

        /// <summary>
        /// ActionType of ExpandAccessType for SendDossierToOwnUnit.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SendDossierToOwnUnit_ExpandAccessTypeActionType { get; set; }

        /// <summary>
        /// ExpandAccessType value for SendDossierToOwnUnit.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.ExpandAccessTypeValue SendDossierToOwnUnit_ExpandAccessTypeValue { get; set; }

        #endregion

        #region SendDossierInternally

        /// <summary>
        /// Is Archive enabled for SendDossierInternally.
        /// </summary>
        public bool SendDossierInternally_ArchiveEnabled { get; set; }

        /// <summary>
        /// ActionType of Archive for SendDossierInternally.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SendDossierInternally_ArchiveActionType { get; set; }

        /// <summary>
        /// Is SuggestAssignToCase enabled for SendDossierInternally.
        /// </summary>
        public bool SendDossierInternally_SuggestAssignToCaseEnabled { get; set; }

        /// <summary>
        /// SuggestAssignToCase only if archived or to be archived for SendDossierInternally.
        /// </summary>
        public bool SendDossierInternally_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived { get; set; }

        /// <summary>
        /// SuggestAssignToCase require confirmation for SendDossierInternally.
        /// </summary>
        public bool SendDossierInternally_SuggestAssignToCaseRequireConfirmation { get; set; }

        /// <summary>
        /// Is ExpandAccessType enabled for SendDossierInternally.
        /// </summary>
        public bool SendDossierInternally_ExpandAccessTypeEnabled { get; set; }

        /// <summary>
        /// ActionType of ExpandAccessType for SendDossierInternally.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SendDossierInternally_ExpandAccessTypeActionType { get; set; }

        /// <summary>
        /// ExpandAccessType value for SendDossierInternally.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.ExpandAccessTypeValue SendDossierInternally_ExpandAccessTypeValue { get; set; }

        #endregion

        #region SendDossierExternally

        /// <summary>
        /// Is Archive enabled for SendDossierExternally.
        /// </summary>
        public bool SendDossierExternally_ArchiveEnabled { get; set; }

        /// <summary>
        /// ActionType of Archive for SendDossierExternally.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SendDossierExternally_ArchiveActionType { get; set; }

        /// <summary>
        /// Is SuggestAssignToCase enabled for SendDossierExternally.
        /// </summary>
        public bool SendDossierExternally_SuggestAssignToCaseEnabled { get; set; }

        /// <summary>
        /// SuggestAssignToCase only if archived or to be archived for SendDossierExternally.
        /// </summary>
        public bool SendDossierExternally_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived { get; set; }

        /// <summary>
        /// SuggestAssignToCase require confirmation for SendDossierExternally.
        /// </summary>
        public bool SendDossierExternally_SuggestAssignToCaseRequireConfirmation { get; set; }

        /// <summary>
        /// Is ExpandAccessType enabled for SendDossierExternally.
        /// </summary>
        public bool SendDossierExternally_ExpandAccessTypeEnabled { get; set; }

        /// <summary>
        /// ActionType of ExpandAccessType for SendDossierExternally.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.CaseHelpActionType SendDossierExternally_ExpandAccessTypeActionType { get; set; }

        /// <summary>
        /// ExpandAccessType value for SendDossierExternally.
        /// </summary>
        public Product.F2.Common.CaseHelpAdm.DTOs.Features.ExpandAccessTypeValue SendDossierExternally_ExpandAccessTypeValue { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// This leaves every flag false, every enum property at its zero value and Id at 0. An
        /// instance can therefore be created without a DTO, for example to be filled property by
        /// property.
        /// </summary>
        public CaseHelpAdm()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CaseHelpAdm"/> class.
        /// </summary>
        /// <param name="dto">DTO to use</param>
        public CaseHelpAdm(CaseHelpAdmDTO dto)
        {
            #region General

            // Each nested DTO member maps to one flat property named Group_Feature, which keeps
            // the whole configuration in a single table row. A new DTO member needs a property
            // here plus a line in both this constructor and ToDTO. If a line is left out, that
            // setting silently falls back to false or the enum's zero value after a round trip.
            General_NewDossiersHaveCaseHelpEnabled = dto.General.NewDossiersHaveCaseHelpEnabled;

            #endregion

            #region EHJ02

            NewCase_SetResponsibleEnabled = dto.NewCase.SetResponsible.Enabled;
            // NewCase carries a SetResponsibleValue, while EditDossier and EditCase carry a
            // SetResponsibleMode. The two sides use different enum types, so their values cannot
            // be copied across one another.
            NewCase_SetResponsibleValue = dto.NewCase.SetResponsible.Value;
            NewCase_DuplicateTitleCheckEnabled = dto.NewCase.DuplicateTitleCheckEnabled;

            #endregion

            #region EHF23

            // EditDossier and EditCase each store only an enabled flag and a mode. They have no
            // value or duplicate-title setting.
            EditDossier_SetResponsibleEnabled = dto.EditDossier.SetResponsible.Enabled;
            EditDossier_SetResponsibleMode = dto.EditDossier.SetResponsible.Mode;

            #endregion

            #region EHF07

            EditCase_SetResponsibleEnabled = dto.EditCase.SetResponsible.Enabled;
            EditCase_SetResponsibleMode = dto.EditCase.SetResponsible.Mode;

            #endregion

            #region SaveDossier

            // Only SaveDossier reads its archive settings from the ArchiveAndSetLetterDayToToday
            // group. The other actions use a group named Archive that has no SetLetterDayToToday
            // member, so SaveDossier_ArchiveSetLetterDayToToday is the only letter-day column in
            // the row.
            SaveDossier_ArchiveEnabled = dto.SaveDossier.ArchiveAndSetLetterDayToToday.Enabled;
            SaveDossier_ArchiveActionType = dto.SaveDossier.ArchiveAndSetLetterDayToToday.ActionType;
            SaveDossier_ArchiveSetLetterDayToToday = dto.SaveDossier.ArchiveAndSetLetterDayToToday.SetLetterDayToToday;

            SaveDossier_SuggestAssignToCaseEnabled = dto.SaveDossier.SuggestAssignToCase.Enabled;
            // OnlyIfArchivedOrToBeArchived and RequireConfirmation are stored even when Enabled is
            // false. Turning the feature off therefore keeps the earlier choices, and they come
            // back unchanged if it is turned on again.
            SaveDossier_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived = dto.SaveDossier.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived;
            SaveDossier_SuggestAssignToCaseRequireConfirmation = dto.SaveDossier.SuggestAssignToCase.RequireConfirmation;

            SaveDossier_ExpandAccessTypeEnabled = dto.SaveDossier.ExpandAccessType.Enabled;
            // Enum values are copied as they are, with no range check, so a numeric value that is
            // not a defined member of the enum passes through to storage unchanged.
            SaveDossier_ExpandAccessTypeActionType = dto.SaveDossier.ExpandAccessType.ActionType;
            SaveDossier_ExpandAccessTypeValue = dto.SaveDossier.ExpandAccessType.Value;

            #endregion

            #region SaveInboundDossier

            // From here on, every save and send action stores the same eight settings: two for
            // Archive, three for SuggestAssignToCase and three for ExpandAccessType. Keeping the
            // pattern identical lets each block be checked against the next.
            SaveInboundDossier_ArchiveEnabled = dto.SaveInboundDossier.Archive.Enabled;
            SaveInboundDossier_ArchiveActionType = dto.SaveInboundDossier.Archive.ActionType;

            SaveInboundDossier_SuggestAssignToCaseEnabled = dto.SaveInboundDossier.SuggestAssignToCase.Enabled;
            SaveInboundDossier_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived = dto.SaveInboundDossier.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived;
            SaveInboundDossier_SuggestAssignToCaseRequireConfirmation = dto.SaveInboundDossier.SuggestAssignToCase.RequireConfirmation;

            SaveInboundDossier_ExpandAccessTypeEnabled = dto.SaveInboundDossier.ExpandAccessType.Enabled;
            SaveInboundDossier_ExpandAccessTypeActionType = dto.SaveInboundDossier.ExpandAccessType.ActionType;
            SaveInboundDossier_ExpandAccessTypeValue = dto.SaveInboundDossier.ExpandAccessType.Value;

            #endregion

            #region SendDossierToOwnUnit

            // SendDossierToOwnUnit, SendDossierInternally and SendDossierExternally are kept as
            // separate columns, so each way of sending can be configured on its own even though
            // the three have the same shape.
            SendDossierToOwnUnit_ArchiveEnabled = dto.SendDossierToOwnUnit.Archive.Enabled;
            SendDossierToOwnUnit_ArchiveActionType = dto.SendDossierToOwnUnit.Archive.ActionType;

            SendDossierToOwnUnit_SuggestAssignToCaseEnabled = dto.SendDossierToOwnUnit.SuggestAssignToCase.Enabled;
            SendDossierToOwnUnit_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived = dto.SendDossierToOwnUnit.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived;
            SendDossierToOwnUnit_SuggestAssignToCaseRequireConfirmation = dto.SendDossierToOwnUnit.SuggestAssignToCase.RequireConfirmation;

            SendDossierToOwnUnit_ExpandAccessTypeEnabled = dto.SendDossierToOwnUnit.ExpandAccessType.Enabled;
            SendDossierToOwnUnit_ExpandAccessTypeActionType = dto.SendDossierToOwnUnit.ExpandAccessType.ActionType;
            SendDossierToOwnUnit_ExpandAccessTypeValue = dto.SendDossierToOwnUnit.ExpandAccessType.Value;

            #endregion

            #region SendDossierInternally

            SendDossierInternally_ArchiveEnabled = dto.SendDossierInternally.Archive.Enabled;
            SendDossierInternally_ArchiveActionType = dto.SendDossierInternally.Archive.ActionType;

            SendDossierInternally_SuggestAssignToCaseEnabled = dto.SendDossierInternally.SuggestAssignToCase.Enabled;
            SendDossierInternally_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived = dto.SendDossierInternally.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived;
            SendDossierInternally_SuggestAssignToCaseRequireConfirmation = dto.SendDossierInternally.SuggestAssignToCase.RequireConfirmation;

            SendDossierInternally_ExpandAccessTypeEnabled = dto.SendDossierInternally.ExpandAccessType.Enabled;
            SendDossierInternally_ExpandAccessTypeActionType = dto.SendDossierInternally.ExpandAccessType.ActionType;
            SendDossierInternally_ExpandAccessTypeValue = dto.SendDossierInternally.ExpandAccessType.Value;

            #endregion

            #region SendDossierExternally

            SendDossierExternally_ArchiveEnabled = dto.SendDossierExternally.Archive.Enabled;
            SendDossierExternally_ArchiveActionType = dto.SendDossierExternally.Archive.ActionType;

            SendDossierExternally_SuggestAssignToCaseEnabled = dto.SendDossierExternally.SuggestAssignToCase.Enabled;
            SendDossierExternally_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived = dto.SendDossierExternally.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived;
            SendDossierExternally_SuggestAssignToCaseRequireConfirmation = dto.SendDossierExternally.SuggestAssignToCase.RequireConfirmation;

            SendDossierExternally_ExpandAccessTypeEnabled = dto.SendDossierExternally.ExpandAccessType.Enabled;
            SendDossierExternally_ExpandAccessTypeActionType = dto.SendDossierExternally.ExpandAccessType.ActionType;
            SendDossierExternally_ExpandAccessTypeValue = dto.SendDossierExternally.ExpandAccessType.Value;

            #endregion
        }

        #endregion

        #region ICustomDBAppSettingValueType Members

        /// <summary>
        /// Returns information about the object as DTO structure
        /// </summary>
        /// <returns>A DTO typed C# structure with the information about the object</returns>
        public ICustomDBAppSettingDTO ToDTO()
        {
            // The DTO constructor is assumed to create every nested group (General, NewCase,
            // EditDossier, EditCase, SaveDossier, SaveInboundDossier and the three Send groups),
            // because the code below writes straight into them without creating any. If a group
            // were left null, the first assignment into it would throw a NullReferenceException.
            var dto = new CaseHelpAdmDTO();

            #region General

            // Each assignment in this method is the reverse of the matching line in the
            // constructor. Converting a DTO to this class and back gives equal settings in every
            // group; only Id is left out.
            dto.General.NewDossiersHaveCaseHelpEnabled = General_NewDossiersHaveCaseHelpEnabled;

            #endregion

            #region EHJ02

            dto.NewCase.SetResponsible.Enabled = NewCase_SetResponsibleEnabled;
            dto.NewCase.SetResponsible.Value = NewCase_SetResponsibleValue;
            dto.NewCase.DuplicateTitleCheckEnabled = NewCase_DuplicateTitleCheckEnabled;

            #endregion

            #region EHF23

            dto.EditDossier.SetResponsible.Enabled = EditDossier_SetResponsibleEnabled;
            dto.EditDossier.SetResponsible.Mode = EditDossier_SetResponsibleMode;

            #endregion

            #region EHF07

            dto.EditCase.SetResponsible.Enabled = EditCase_SetResponsibleEnabled;
            dto.EditCase.SetResponsible.Mode = EditCase_SetResponsibleMode;

            #endregion

            #region SaveDossier

            // This mirrors the constructor, writing the SaveDossier archive settings back into
            // ArchiveAndSetLetterDayToToday rather than Archive, so the SetLetterDayToToday value
            // survives the round trip.
            dto.SaveDossier.ArchiveAndSetLetterDayToToday.Enabled = SaveDossier_ArchiveEnabled;
            dto.SaveDossier.ArchiveAndSetLetterDayToToday.ActionType = SaveDossier_ArchiveActionType;
            dto.SaveDossier.ArchiveAndSetLetterDayToToday.SetLetterDayToToday = SaveDossier_ArchiveSetLetterDayToToday;

            // In this method ExpandAccessType is written before SuggestAssignToCase, while the
            // constructor uses the opposite order. Each assignment is independent of the others,
            // so the order has no effect on the result.
            dto.SaveDossier.ExpandAccessType.Enabled = SaveDossier_ExpandAccessTypeEnabled;
            dto.SaveDossier.ExpandAccessType.ActionType = SaveDossier_ExpandAccessTypeActionType;
            dto.SaveDossier.ExpandAccessType.Value = SaveDossier_ExpandAccessTypeValue;

            dto.SaveDossier.SuggestAssignToCase.Enabled = SaveDossier_SuggestAssignToCaseEnabled;
            dto.SaveDossier.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived = SaveDossier_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived;
            dto.SaveDossier.SuggestAssignToCase.RequireConfirmation = SaveDossier_SuggestAssignToCaseRequireConfirmation;

            #endregion

            #region SaveInboundDossier

            dto.SaveInboundDossier.Archive.Enabled = SaveInboundDossier_ArchiveEnabled;
            dto.SaveInboundDossier.Archive.ActionType = SaveInboundDossier_ArchiveActionType;

            dto.SaveInboundDossier.ExpandAccessType.Enabled = SaveInboundDossier_ExpandAccessTypeEnabled;
            dto.SaveInboundDossier.ExpandAccessType.ActionType = SaveInboundDossier_ExpandAccessTypeActionType;
            dto.SaveInboundDossier.ExpandAccessType.Value = SaveInboundDossier_ExpandAccessTypeValue;

            dto.SaveInboundDossier.SuggestAssignToCase.Enabled = SaveInboundDossier_SuggestAssignToCaseEnabled;
            dto.SaveInboundDossier.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived = SaveInboundDossier_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived;
            dto.SaveInboundDossier.SuggestAssignToCase.RequireConfirmation = SaveInboundDossier_SuggestAssignToCaseRequireConfirmation;

            #endregion

            #region SendDossierToOwnUnit

            dto.SendDossierToOwnUnit.Archive.Enabled = SendDossierToOwnUnit_ArchiveEnabled;
            dto.SendDossierToOwnUnit.Archive.ActionType = SendDossierToOwnUnit_ArchiveActionType;

            dto.SendDossierToOwnUnit.ExpandAccessType.Enabled = SendDossierToOwnUnit_ExpandAccessTypeEnabled;
            dto.SendDossierToOwnUnit.ExpandAccessType.ActionType = SendDossierToOwnUnit_ExpandAccessTypeActionType;
            dto.SendDossierToOwnUnit.ExpandAccessType.Value = SendDossierToOwnUnit_ExpandAccessTypeValue;

            dto.SendDossierToOwnUnit.SuggestAssignToCase.Enabled = SendDossierToOwnUnit_SuggestAssignToCaseEnabled;
            dto.SendDossierToOwnUnit.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived = SendDossierToOwnUnit_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived;
            dto.SendDossierToOwnUnit.SuggestAssignToCase.RequireConfirmation = SendDossierToOwnUnit_SuggestAssignToCaseRequireConfirmation;

            #endregion

            #region SendDossierInternally

            dto.SendDossierInternally.Archive.Enabled = SendDossierInternally_ArchiveEnabled;
            dto.SendDossierInternally.Archive.ActionType = SendDossierInternally_ArchiveActionType;

            dto.SendDossierInternally.ExpandAccessType.Enabled = SendDossierInternally_ExpandAccessTypeEnabled;
            dto.SendDossierInternally.ExpandAccessType.ActionType = SendDossierInternally_ExpandAccessTypeActionType;
            dto.SendDossierInternally.ExpandAccessType.Value = SendDossierInternally_ExpandAccessTypeValue;

            dto.SendDossierInternally.SuggestAssignToCase.Enabled = SendDossierInternally_SuggestAssignToCaseEnabled;
            dto.SendDossierInternally.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived = SendDossierInternally_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived;
            dto.SendDossierInternally.SuggestAssignToCase.RequireConfirmation = SendDossierInternally_SuggestAssignToCaseRequireConfirmation;

            #endregion

            #region SendDossierExternally

            dto.SendDossierExternally.Archive.Enabled = SendDossierExternally_ArchiveEnabled;
            dto.SendDossierExternally.Archive.ActionType = SendDossierExternally_ArchiveActionType;

            dto.SendDossierExternally.ExpandAccessType.Enabled = SendDossierExternally_ExpandAccessTypeEnabled;
            dto.SendDossierExternally.ExpandAccessType.ActionType = SendDossierExternally_ExpandAccessTypeActionType;
            dto.SendDossierExternally.ExpandAccessType.Value = SendDossierExternally_ExpandAccessTypeValue;

            dto.SendDossierExternally.SuggestAssignToCase.Enabled = SendDossierExternally_SuggestAssignToCaseEnabled;
            dto.SendDossierExternally.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived = SendDossierExternally_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived;
            dto.SendDossierExternally.SuggestAssignToCase.RequireConfirmation = SendDossierExternally_SuggestAssignToCaseRequireConfirmation;

            #endregion

            // Id is not written to the DTO, so converting to a DTO and back loses the row key. The
            // caller has to carry Id over if the result must update the same row rather than add a
            // new one.
            return dto;
        }
        #endregion
    }
}
