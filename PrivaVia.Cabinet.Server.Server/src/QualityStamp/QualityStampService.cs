/*
 * Public entry point for quality stamps on cases. It checks rules first and then delegates storage
 * to QualityStampHandler. Create/update and delete both run the same checks: read access to the
 * case, the case being neither closed nor locked, and the QualityStamper privilege. Any failed
 * check throws before anything is written. Reads check only read access and can skip that check.
 * They return a DTO, or null when the case has no stamp.
 */
using System;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.QualityStamp;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.QualityStamp
{
    public class QualityStampService
    {
        /// <summary>
        /// The underscore delegate localizes the user-facing error texts and fills in {0}-style
        /// arguments.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private QualityStampHandler handler;
        private NodeLockService lockService;

        public ICurrentUserService CurrentUserService
        {
            // Resolved on each access, so the checks use whoever is the current user at call time.
            get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); }
        }

        ICurrentUserInformation CurrentUserInformation
        {
            get { return CurrentUserService.Context; }
        }

        EsdhUserInfo CurrentUserInfo
        {
            get { return CurrentUserInformation.CurrentUserInfo; }
        }

        public QualityStampService()
        {
            handler = new QualityStampHandler();
            lockService = new NodeLockService();
        }

        private void CheckCaseAccessRights(long caseNodeId)
        {
            if (!AccessHandler.AccessRightRead(caseNodeId, this.CurrentUserInfo))
                throw new AccessDeniedException(_("The qualitystamp could not be created, because you do not have read access to the corresponding case."));
        }

        private void CheckIfUserHasPrivilege()
        {
            if (!CurrentUserInfo.HasUserPrivilege(PrivaVia.Product.F2.Common.RolePrivilege.PrivilegeTypeType.QualityStamper))
                throw new MissingPrivilegeException(_("The qualitystamp could not be created, because you do not have the QualityStamper privilege."), false, true,
                    PrivaVia.Product.F2.Common.RolePrivilege.PrivilegeTypeType.QualityStamper);
        }

        public void CreateOrUpdateQualityStamp(QualityStampArgs args)
        {
            // Access is checked first, so a user without read access gets an access error before
            // anything about the case's status or lock is revealed.
            CheckCaseAccessRights(args.CaseNodeId);
            ThrowIfOnClosedOrLockedCase(args.CaseNodeId);
            CheckIfUserHasPrivilege();       

            handler.Save(args.CaseNodeId, args.Description);
        }

        /// <summary>
        /// skipAccessCheck lets trusted internal callers read a stamp without the read-access
        /// check.
        /// </summary>
        public QualityStampDTO GetQualityStamp(long caseNodeId, bool skipAccessCheck = false)
        {
            if (!skipAccessCheck)
                CheckCaseAccessRights(caseNodeId);

            var qs = handler.Get(caseNodeId);
            if (qs != null)
            {
                // A stamp with no CreatedDate gets DateTime.MinValue in the DTO instead of null.
                return new QualityStampDTO()
                {
                    CaseNodeId = qs.CaseNodeId,
                    Description = qs.Description,
                    CreatedBy = qs.CreatedBy,
                    CreatedDate = qs.CreatedDate ?? DateTime.MinValue
                };
            }
            // Null means the case has no stamp. It is not an error.
            return null;

        }

        public void DeleteQualityStamp(long caseNodeId)
        {
            CheckCaseAccessRights(caseNodeId);
            ThrowIfOnClosedOrLockedCase(caseNodeId);
            CheckIfUserHasPrivilege();

            handler.Delete(caseNodeId);
        }

        private F2Case GetCaseOrThrow(long caseNodeId)
        {
            // A missing case throws a plain Exception rather than a validation error.
            var caseObj = new CaseHandler().Read(caseNodeId, false);
            if (caseObj == null)
                throw new Exception($"Unable to read case with nodeId {caseNodeId}");
            return caseObj;
        }

        private void ThrowIfOnClosedOrLockedCase(long caseNodeId)
        {
            var caseObj = GetCaseOrThrow(caseNodeId);
            // Closed cases are blocked only under Full status semantics. Under any other semantics
            // only the lock check applies.
            if (CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full && caseObj.Status == F2Case.CaseStatus.Closed)
                throw new ValidationException(_("A qualitystamp cannot be created on the case {0} because it is closed.", caseObj.F2CaseNumber));

            // Checked after the status, so a closed case reports the closed error even when it is
            // also locked.
            this.lockService.AssertNotLocked(caseObj.NodeId);
        }
    }
}
