/*
 * Holds the administrator's case-help settings, one section per situation: general, new case,
 * editing a dossier or a case, saving a dossier, saving an inbound dossier, and the three ways of
 * sending a dossier. Every section is created with the instance and its setter refuses null, so
 * the getters never return null and Default can write nested values straight away. Equality and
 * hashing are built from each section's own Equals and GetHashCode.
 */
using System;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs
{
    public class CaseHelpAdmDTO : ICustomDBAppSettingDTO, IEquatable<CaseHelpAdmDTO>
    {
        public CaseHelpGeneralDTO General
        {
            get => _general;
            // Throwing on null keeps every section present; a caller that assigns null fails here
            // rather than later in Equals or GetHashCode.
            set => _general = value ?? throw new ArgumentNullException(nameof(General));
        }

        public CaseHelpOnNewCaseDTO NewCase
        {
            get => _newCase;
            set => _newCase = value ?? throw new ArgumentNullException(nameof(NewCase));
        }

        public CaseHelpOnEditDTO EditDossier
        {
            get => _editDossier;
            set => _editDossier = value ?? throw new ArgumentNullException(nameof(EditDossier));
        }

        /// <summary>
        /// Uses the same section type as EditDossier but is a separate instance with its own
        /// defaults.
        /// </summary>
        public CaseHelpOnEditDTO EditCase
        {
            get => _editCase;
            set => _editCase = value ?? throw new ArgumentNullException(nameof(EditCase));
        }

        public CaseHelpOnSaveDossierDTO SaveDossier
        {
            get => _saveDossier;
            set => _saveDossier = value ?? throw new ArgumentNullException(nameof(SaveDossier));
        }
        
        /// <summary>
        /// Inbound saving shares the settings type used by the three send sections.
        /// </summary>
        public CaseHelpForSentDossierDTO SaveInboundDossier
        {
            get => _saveInboundDossier;
            set => _saveInboundDossier = value ?? throw new ArgumentNullException(nameof(SaveInboundDossier));
        }
        
        public CaseHelpForSentDossierDTO SendDossierToOwnUnit
        {
            get => _sendDossierToOwnUnit;
            set => _sendDossierToOwnUnit = value ?? throw new ArgumentNullException(nameof(SendDossierToOwnUnit));
        }
        
        public CaseHelpForSentDossierDTO SendDossierInternally
        {
            get => _sendDossierInternally;
            set => _sendDossierInternally = value ?? throw new ArgumentNullException(nameof(SendDossierInternally));
        }
        
        public CaseHelpForSentDossierDTO SendDossierExternally
        {
            get => _sendDossierExternally;
            set => _sendDossierExternally = value ?? throw new ArgumentNullException(nameof(SendDossierExternally));
        }
        
        /// <summary>
        /// Builds a fresh instance on every read, so changing the returned object does not change
        /// later defaults. Settings not named here keep their type defaults; for example,
        /// NewCase.DuplicateTitleCheckEnabled stays false.
        /// </summary>
        public static CaseHelpAdmDTO Default
        {
            get
            {
                var dto = new CaseHelpAdmDTO();

                dto.General.NewDossiersHaveCaseHelpEnabled = true;

                dto.NewCase.SetResponsible.Enabled = true;
                dto.NewCase.SetResponsible.Value = SetResponsibleValue.TheUser;

                // Editing a dossier uses WhenNotUserSetUser, while editing a case below uses
                // WhenBlankSetUser.
                dto.EditDossier.SetResponsible.Enabled = true;
                dto.EditDossier.SetResponsible.Mode = SetResponsibleMode.WhenNotUserSetUser;

                dto.EditCase.SetResponsible.Enabled = true;
                dto.EditCase.SetResponsible.Mode = SetResponsibleMode.WhenBlankSetUser;

                // Archiving on save is off here, while the assign-to-case suggestion is on with
                // OnlyIfArchivedOrToBeArchived and RequireConfirmation set.
                dto.SaveDossier.ArchiveAndSetLetterDayToToday.Enabled = false;
                dto.SaveDossier.ExpandAccessType.Enabled = true;
                dto.SaveDossier.ExpandAccessType.ActionType = CaseHelpActionType.Suggest;
                dto.SaveDossier.ExpandAccessType.Value = ExpandAccessTypeValue.TheResponsibleUnit;
                dto.SaveDossier.SuggestAssignToCase.Enabled = true;
                dto.SaveDossier.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived = true;
                dto.SaveDossier.SuggestAssignToCase.RequireConfirmation = true;

                dto.SaveInboundDossier.Archive.Enabled = true;
                dto.SaveInboundDossier.Archive.ActionType = CaseHelpActionType.Suggest;
                dto.SaveInboundDossier.ExpandAccessType.Enabled = true;
                dto.SaveInboundDossier.ExpandAccessType.ActionType = CaseHelpActionType.Suggest;
                dto.SaveInboundDossier.ExpandAccessType.Value = ExpandAccessTypeValue.TheResponsibleUnit;
                dto.SaveInboundDossier.SuggestAssignToCase.Enabled = true;
                dto.SaveInboundDossier.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived = true;
                dto.SaveInboundDossier.SuggestAssignToCase.RequireConfirmation = true;

                // Sending to the own unit turns archiving and the assign-to-case suggestion off,
                // unlike the internal and external send sections.
                dto.SendDossierToOwnUnit.Archive.Enabled = false;
                dto.SendDossierToOwnUnit.ExpandAccessType.Enabled = true;
                dto.SendDossierToOwnUnit.ExpandAccessType.ActionType = CaseHelpActionType.Suggest;
                dto.SendDossierToOwnUnit.ExpandAccessType.Value = ExpandAccessTypeValue.TheResponsibleUnit;
                dto.SendDossierToOwnUnit.SuggestAssignToCase.Enabled = false;

                dto.SendDossierInternally.Archive.Enabled = true;
                dto.SendDossierInternally.Archive.ActionType = CaseHelpActionType.Suggest;
                dto.SendDossierInternally.ExpandAccessType.Enabled = true;
                dto.SendDossierInternally.ExpandAccessType.ActionType = CaseHelpActionType.Suggest;
                // Internal and external sending widen access to All, while saving and sending to
                // the own unit widen it to TheResponsibleUnit.
                dto.SendDossierInternally.ExpandAccessType.Value = ExpandAccessTypeValue.All;
                dto.SendDossierInternally.SuggestAssignToCase.Enabled = true;
                dto.SendDossierInternally.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived = true;
                dto.SendDossierInternally.SuggestAssignToCase.RequireConfirmation = true;

                dto.SendDossierExternally.Archive.Enabled = true;
                dto.SendDossierExternally.Archive.ActionType = CaseHelpActionType.Suggest;
                dto.SendDossierExternally.ExpandAccessType.Enabled = true;
                dto.SendDossierExternally.ExpandAccessType.ActionType = CaseHelpActionType.Suggest;
                dto.SendDossierExternally.ExpandAccessType.Value = ExpandAccessTypeValue.All;
                dto.SendDossierExternally.SuggestAssignToCase.Enabled = true;
                dto.SendDossierExternally.SuggestAssignToCase.OnlyIfArchivedOrToBeArchived = true;
                dto.SendDossierExternally.SuggestAssignToCase.RequireConfirmation = true;

                return dto;
            }
        }

        /// <summary>
        /// Initialised here so an object made with the parameterless constructor already has every
        /// section before any setter runs.
        /// </summary>
        private CaseHelpGeneralDTO _general = new CaseHelpGeneralDTO();
        private CaseHelpOnNewCaseDTO _newCase = new CaseHelpOnNewCaseDTO();
        private CaseHelpOnEditDTO _editDossier = new CaseHelpOnEditDTO();
        private CaseHelpOnEditDTO _editCase = new CaseHelpOnEditDTO();
        private CaseHelpOnSaveDossierDTO _saveDossier = new CaseHelpOnSaveDossierDTO();
        private CaseHelpForSentDossierDTO _saveInboundDossier = new CaseHelpForSentDossierDTO();
        private CaseHelpForSentDossierDTO _sendDossierToOwnUnit = new CaseHelpForSentDossierDTO();
        private CaseHelpForSentDossierDTO _sendDossierInternally = new CaseHelpForSentDossierDTO();
        private CaseHelpForSentDossierDTO _sendDossierExternally = new CaseHelpForSentDossierDTO();

        public bool Equals(CaseHelpAdmDTO other)
        {
            // Null gives false; because the setters reject null, no section on either side can be
            // null here.
            if (other == null) return false;
            return
                General.Equals(other.General) &&
                NewCase.Equals(other.NewCase) &&
                EditDossier.Equals(other.EditDossier) &&
                EditCase.Equals(other.EditCase) &&
                SaveDossier.Equals(other.SaveDossier) &&
                SaveInboundDossier.Equals(other.SaveInboundDossier) &&
                SendDossierToOwnUnit.Equals(other.SendDossierToOwnUnit) &&
                SendDossierInternally.Equals(other.SendDossierInternally) &&
                SendDossierExternally.Equals(other.SendDossierExternally);
        }

        public override bool Equals(object obj)
        {
            // Any other type, or null, gives false.
            if (obj is CaseHelpAdmDTO other) return Equals(other);
            return false;
        }

        public override int GetHashCode()
        {
            // Joins the nine section hash codes into one string and hashes that string, so equal
            // DTOs give equal hashes as long as each section's hash follows its own Equals.
            var str =
$@"
{General.GetHashCode()}
_{NewCase.GetHashCode()}
_{EditDossier.GetHashCode()}
_{EditCase.GetHashCode()}
_{SaveDossier.GetHashCode()}
_{SaveInboundDossier.GetHashCode()}
_{SendDossierToOwnUnit.GetHashCode()}
_{SendDossierInternally.GetHashCode()}
_{SendDossierExternally.GetHashCode()}"
;
            return str.GetHashCode();
        }
    }
}
