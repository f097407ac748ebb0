/*
 * Maps an approval process template row to the ApprovalProcessTemplate relation, with the owner
 * document's title as a derived column and the responsible and step templates as related objects,
 * and turns it into an ApprovalTemplateDTO for clients. The constructor and UpdateApprovalTemplate
 * apply the same rules: Urgent is only taken when an app setting allows it, and
 * CreateAnswerAutomatically only when the license allows it. RelativeDeadline feeds both the DTO
 * and CalculateDeadline through one RelativeDate helper.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Client;
using PrivaVia.Product.F2.Common;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.Templates;
using DBGeneric = PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    [DBGeneric.Relation("ApprovalProcessTemplate")]
    public class ApprovalProcessTemplate
    {
        #region Columns

        [DBGeneric.Mapping(DBGeneric.Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public int Owner_DocId { get; protected set; }
        public string Name { get; protected set; }

        public int? ApprovalType { get; protected set; }
        public bool Urgent { get; protected set; }
        public bool CreateAnswerAutomatically { get; protected set; }
        public string ExternalId { get; set; }
        public string DocumentTitle { get; protected set; }
        public int? RelativeDeadline { get; set; }

        #region TemplateOwner (from doc table)

        /// <summary>
        /// Filled by the mapping layer from a subquery on the doc table, so it holds the owner
        /// document's docTitle after a load; the constructors never set it.
        /// </summary>
        [DBGeneric.Mapping(DBGeneric.Field.Derived, Sql = "select docTitle from doc where doc.Id = Owner_DocId")]
        public string TemplateOwner { get; set; }

        #endregion TemplateOwner (from doc table)

        #region TemplateLocation

        [DBGeneric.Mapping(DBGeneric.Field.ObjectRelation)]
        public string TemplateLocation { get; set; }

        #endregion TemplateLocation

        #region ResponsibleTemplate

        [DBGeneric.Mapping(DBGeneric.Field.ObjectRelation)]
        public ApprovalResponsibleTemplate ResponsibleTemplate { get; set; }

        #endregion ResponsibleTemplate

        #region StepTemplates

        [DBGeneric.Mapping(DBGeneric.Field.ObjectRelation)]
        public List<ApprovalStepTemplate> StepTemplates { get; set; }

        #endregion StepTemplates

        /// <summary>
        /// Resolved from the container on each access, so the constructor and
        /// UpdateApprovalTemplate need ILicenseService registered before they run.
        /// </summary>
        private PrivaVia.F2.License.LicenseInformation LicenseInformation => ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>().LicenseInformation;
        #endregion Columns

        #region Constructors

        /// <summary>
        /// Leaves StepTemplates null, so GetStepDTOs and ToDTO rely on the mapping layer filling
        /// the list after a load.
        /// </summary>
        public ApprovalProcessTemplate()
        {
        }

        public ApprovalProcessTemplate(int owner_DocId, string name, int? approvalType, bool urgent,
                                       bool createAnswerAutomatically, string docTitle, string externalId, int? relativeDeadline)
        {
            Owner_DocId = owner_DocId;
            Name = name;
            ApprovalType = approvalType;
            // When the setting hides the urgent checkbox, the passed value is dropped: a new
            // template keeps false, and an update keeps the stored value.
            if (!ApprovalProcessAppSettings.HideUrgentCheckboxOnApproval) Urgent = urgent;

            // Without the license the flag is never copied, so it stays false on a new template
            // and unchanged on an update.
            if (LicenseInformation.AutomaticApprovalAnswerCreationLicensed)
                CreateAnswerAutomatically = createAnswerAutomatically;

            DocumentTitle = docTitle;
            ExternalId = externalId;
            // An empty list lets ToDTO run on a freshly built template without a null
            // StepTemplates.
            StepTemplates = new List<ApprovalStepTemplate>();
            RelativeDeadline = relativeDeadline;
        }

        /// <summary>
        /// Unlike the constructor, it leaves ExternalId, StepTemplates and ResponsibleTemplate
        /// untouched.
        /// </summary>
        public void UpdateApprovalTemplate(int owner_DocId, string name, int? approvalType, bool urgent,
                                       bool createAnswerAutomatically, string docTitle, int? relativeDeadline)
        {
            Owner_DocId = owner_DocId;
            Name = name;
            ApprovalType = approvalType;
            if (!ApprovalProcessAppSettings.HideUrgentCheckboxOnApproval) Urgent = urgent;

            if (LicenseInformation.AutomaticApprovalAnswerCreationLicensed)
                CreateAnswerAutomatically = createAnswerAutomatically;

            DocumentTitle = docTitle;
            RelativeDeadline = relativeDeadline;
        }

        #endregion Constructors

        #region To DTO

        private List<ApprovalStepBaseDTO> GetStepDTOs()
        {
            List<ApprovalStepBaseDTO> stepDTOs = new List<ApprovalStepBaseDTO>();
            // Keeps the stored step order in the DTO list.
            foreach (ApprovalStepTemplate stepTemplate in StepTemplates)
            {
                stepDTOs.Add(stepTemplate.ToDTO());
            }

            return stepDTOs;
        }

        public ApprovalTemplateDTO ToDTO()
        {
            // A null ApprovalType gives a null DTO type instead of a lookup, and a missing
            // ResponsibleTemplate reports NoExtraNotifications.
            ApprovalTemplateDTO dto = new ApprovalTemplateDTO
                {
                    ApprovalTemplateId = Id,
                    ApprovalType = ApprovalType.HasValue
                        ? DynamicEnums.Impl.GetApprovalProcessType(ApprovalType.Value)
                        : null,
                    Urgent = Urgent,
                    CreateAnswerAutomatically = CreateAnswerAutomatically,
                    TemplateOwner_DocId = Owner_DocId,
                    TemplateName = Name,
                    ApprovalDocumentTemplateTitle = DocumentTitle,
                    ResponsibleActions =
                        ResponsibleTemplate == null
                            ? SubscribedToApprovalProcessActions.NoExtraNotifications
                            : ResponsibleTemplate.SubscribedToActions,
                    Steps = GetStepDTOs(),
                    RelativeDeadline = GetRelativeDate(),
                };
            return dto;
        }

        public DateTime? CalculateDeadline()
        {
            var relativeDate = GetRelativeDate();
            // Returns null when no relative deadline is stored; otherwise the deadline uses the
            // configured default time.
            return relativeDate?.CalculateDeadlineWithTime(ApprovalProcessAppSettings.DeadlineDefaultTime);
        }

        private RelativeDate GetRelativeDate()
        {
            // Shared by ToDTO and CalculateDeadline, so a null RelativeDeadline yields null in
            // both.
            return RelativeDeadline.HasValue ? new RelativeDate(RelativeDeadline.Value) : null;
        }

        #endregion To DTO
    }
}
