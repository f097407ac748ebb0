/*
 * Describes one step inside an approval process template: which actions it subscribes to, its
 * visibility, its case access and a deadline given relative to some starting date. It holds
 * in-memory lists of approver and recipient templates that the mapping ignores, so they are filled
 * from outside. ToDTO turns the step and those lists into a transfer object. CalculateDeadline
 * turns the relative deadline into an actual date using the default time of day from the app
 * settings.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using log4net;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.v2;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    [Relation("ApprovalStepTemplate")]
    public class ApprovalStepTemplate
    {
        #region Properties
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long ProcessTemplate_Id { get; protected set; }
        public SubscribedToApprovalProcessActions SubscribedToActions { get; protected set; }
        /// <summary>
        /// Ignored by the mapping, so rows loaded from the database bring back no approver
        /// templates. Both constructors start this list, and the recipient list below, empty, which
        /// lets ToDTO loop over them.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<ApproverTemplate> ApproverTemplates { get; set; }
        [Mapping(Field.Ignored)]
        public List<ApprovalInfoRecipientTemplate> RecipientTemplates { get; set; }
        
        public VisibilityProfile VisibilityProfile { get;  set; }
        public bool CaseAccess { get;  set; }

        /// <summary>
        /// Null means the step has no deadline. Both ToDTO and CalculateDeadline then give null in
        /// its place.
        /// </summary>
        public int? RelativeDeadline { get; set; }
        #endregion

        #region Constructor

        public ApprovalStepTemplate()
        {
            ApproverTemplates = new List<ApproverTemplate>();
            RecipientTemplates = new List<ApprovalInfoRecipientTemplate>();
        }

        public ApprovalStepTemplate(SubscribedToApprovalProcessActions subscribedToActions, VisibilityProfile visibilityProfile, bool caseAccess, int? relativeDeadline)
        {
            SubscribedToActions = subscribedToActions;
            ApproverTemplates = new List<ApproverTemplate>();
            RecipientTemplates = new List<ApprovalInfoRecipientTemplate>();
            VisibilityProfile = visibilityProfile;
            CaseAccess = caseAccess;
            RelativeDeadline = relativeDeadline;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Records which process template this step belongs to, normally once that template's id is
        /// known.
        /// </summary>
        public void RegisterProcessTemplate(long processTemplate_Id)
        {
            ProcessTemplate_Id = processTemplate_Id;
        }
        
        /// <summary>
        /// Leaves RelativeDeadline unchanged. That value is only changed through its own setter.
        /// </summary>
        public void UpdateStepTemplate(SubscribedToApprovalProcessActions subscribedToActions, VisibilityProfile visibilityProfile, bool caseAccess)
        {
            SubscribedToActions = subscribedToActions;
            VisibilityProfile = visibilityProfile;
            CaseAccess = caseAccess;
        }


        private List<ApprovalActorBaseDTO> GetApproverDTOs()
        {
            var approverDTOs = new List<ApprovalActorBaseDTO>();
            foreach (var approverTemplate in ApproverTemplates)
            {
                approverDTOs.Add(approverTemplate.ToDTO());
            }
            return approverDTOs;
        }

        private List<ApprovalInfoRecipientDTO> GetRecipientDTOs()
        {
            var recipientDTOs = new List<ApprovalInfoRecipientDTO>();
            foreach (var recipientTemplate in RecipientTemplates)
            {
                recipientDTOs.Add(recipientTemplate.ToDTO());
            }
            return recipientDTOs;
        }

        public ApprovalStepTemplateDTO ToDTO()
        {
            return new ApprovalStepTemplateDTO()
            {
                StepTemplateId = Id,
                SubscribedToActions = SubscribedToActions,
                VisibilityProfile = VisibilityProfile,
                CaseAccess = CaseAccess,
                Approvers = GetApproverDTOs(),
                Recipients = GetRecipientDTOs(),
                RelativeDeadline = GetRelativeDate()
            };
        }

        /// <summary>
        /// Returns null when there is no relative deadline. Otherwise RelativeDate works out the
        /// date and applies DeadlineDefaultTime as the time of day.
        /// </summary>
        public DateTime? CalculateDeadline()
        {
            return GetRelativeDate()?.CalculateDeadlineWithTime(ApprovalProcessAppSettings.DeadlineDefaultTime);
        }

        private RelativeDate GetRelativeDate()
        {
            return RelativeDeadline.HasValue ? new RelativeDate(RelativeDeadline.Value) : null;
        }
        #endregion
    }
}
