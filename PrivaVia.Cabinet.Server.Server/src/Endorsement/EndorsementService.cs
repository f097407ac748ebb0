/*
 * Reads, creates, updates and marks endorsements on a node, which is a dossier or a case, for the
 * current user resolved from the object container. Each public operation first checks its
 * arguments and the user's read access on the node. Dossier nodes then go through lock and status
 * rules in EndorsementSharedBusinessLogic, and updates and marks go through an optimistic
 * LastUpdated check. The endorsement row is saved through EndorsementHandler, and its remark types
 * are then replaced as a whole through EndorsementTypeHandler. Every handler property builds a new
 * instance on each access, so the only state kept across calls is the static localizer and logger.
 */
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Endorsements;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Endorsement
{
    public class EndorsementService
    {
        #region " ServerServices "
        /// <summary>
        /// Each access returns a fresh handler, so a flag set on one access is not seen by the next
        /// access of this property.
        /// </summary>
        private EndorsementHandler handler { get { return new EndorsementHandler(); } }
        private EndorsementTypeHandler typeHandler { get { return new EndorsementTypeHandler(); } }
        #endregion

        #region " LocServices "
        private F2DossierHandler F2DossierHandler { get { return new F2DossierHandler(); } }
        private CaseHandler F2CaseHandler { get { return new CaseHandler(); } }
        #endregion

        /// <summary>
        /// Static localizer named "_" so user messages read as _("text {0}", arg), with the
        /// arguments formatted into the placeholders.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(EndorsementService));

        #region "services"
        private NodeLockService NodeLockService { get { return new NodeLockService(); } }
        #endregion
        #region "Get user info"
        /// <summary>
        /// Resolved from the container on every access, and the two properties below chain through
        /// it, so each use of the current user goes back to the container.
        /// </summary>
        public ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }
        private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
        private EsdhUserInfo CurrentUserInfo { get { return this.CurrentUserInformation.CurrentUserInfo; } }
        #endregion




        /// <summary>
        /// Reads the most important endorsement for this dossier.
        /// </summary>
        /// <param name="args">
        /// The arguments containing information on the dossier that the endorsements should be read from.
        /// </param>
        public EndorsementDTO GetMostImportantEndorsementDTOForDossier(GetEndorsementsForNodeArgs args)
        {
            // The most important endorsement is the latest unread or, if none exists, the latest read one.
            var endorsements = this.GetEndorsementsDTOForNode(args);
            // Example: endorsements created Mon (unseen), Tue (seen) and Wed (seen) order as Wed,
            // Tue, Mon, and Mon is returned despite being oldest. If all are seen, Wed is
            // returned. If the list is empty, for example because a user without read access
            // silently gets no endorsements, the result is null.
            var orderedByDate = endorsements.Endorsements.OrderByDescending(e => e.CreatedDate);
            var unreadEndorsement = orderedByDate.FirstOrDefault(e => !e.SeenDate.HasValue);
            return unreadEndorsement ?? orderedByDate.FirstOrDefault();
        }

        /// <summary>
        /// Reads an endorsement by id
        /// </summary>
        public EndorsementDTO GetEndorsementDTOById(GetEndorsementByIdArgs args)
        {
            // Null args or an id of zero or below throws here, before any read.
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.EndorsementId).IsGreaterThan(0);
            // The read itself skips access control, so access is checked afterwards against the
            // endorsement's own node. A missing id returns null rather than throwing, unlike the
            // mark and update paths.
            EndorsementDTO endorsement = ReadEndorsementDTO(args.EndorsementId);
            if (endorsement != null)
                AssertReadAccess(endorsement.NodeId);
            else
                logger.InfoFormat("Found no endorsement with id {0}", args.EndorsementId);
            return endorsement;
        }

        /// <summary>
        /// Reads the endorsements for a node
        /// </summary>
        public EndorsementsDTO GetEndorsementsDTOForNode(GetEndorsementsForNodeArgs args, bool skipAccessCheck = false)
        {
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.NodeId).IsGreaterThan(0);
            // Each entity is decorated with its types before it is converted, so the DTOs include
            // their remark types.
            IEnumerable<EndorsementDTO> dtos = GetEndorsementsForNode(args.NodeId, skipAccessCheck).Select(e => e.ToDTO());
            return new EndorsementsDTO(dtos.ToList());
        }

        /// <summary>
        /// Reads the endorsements (with access checking)
        /// </summary>
        public List<Endorsement> GetEndorsementsForNode(long nodeId, bool skipAccessCheck = false)
        {
            logger.DebugFormat("Reading endorsements for nodeid {0}", nodeId);
            // Without read access the caller gets an empty list, not an exception, so callers
            // cannot tell "no access" from "no endorsements".
            if (!skipAccessCheck && !HasReadAccess(nodeId))
                return new List<Endorsement>(); // User doesn't have read access; silently fail
            // DecorateWithEndorsementTypes runs one type query per endorsement in the list.
            return handler.GetEndorsementsForNode(nodeId).Select(e => this.DecorateWithEndorsementTypes(e)).ToList();
        }

        /// <summary>
        /// No access check at all; callers that expose the result must check access themselves, as
        /// GetEndorsementDTOById does.
        /// </summary>
        public Endorsement ReadEndorsementNoAccessControl(long endorsementId)
        {
            logger.DebugFormat("Reading endorsement with id {0}", endorsementId);
            var endorsement = handler.Get(endorsementId);
            if (endorsement == null)
                return null;

            this.DecorateWithEndorsementTypes(endorsement);
            return endorsement;
        }

        /// <summary>
        /// Reads the list of endorsement remark item types
        /// </summary>
        public List<EnumTypeItem> GetF2EndorsementRemarkItemTypeList()
        {
            // A new enum server is built on every call.
            DynamicEnumsServer enumServer = new DynamicEnumsServer();
            return enumServer.F2EndorsementRemarkItemTypeList;
        }

        protected EndorsementDTO CreateEndorsementFromImport(Endorsement endorsement)
        {
            // This flag is set on one handler instance, and that same instance is used for the save.
            var importHandler = handler;
            // Only this local instance carries the flag; ReadEndorsementDTO below reads through a
            // fresh handler that does not have it.
            importHandler.skipSettingAutomaticValues = true;
            var id = importHandler.Save(endorsement);

            // The types are saved as entities straight from the endorsement. This path runs no
            // read-access, dossier-rule or closed-case checks, though the type handler still
            // asserts the node is not locked.
            typeHandler.SaveTypes(endorsement.EndorsementTypes, id, endorsement.NodeId);
            return this.ReadEndorsementDTO(id);
        }

        /// <summary>
        /// Creates an endorsement
        /// </summary>
        /// <param name="args"></param>
        /// <returns>The newly created endorsement</returns>
        public EndorsementDTO CreateEndorsement(CreateEndorsementArgs args)
        {
            return CreateEndorsement(args, false);
        }

        internal EndorsementDTO CreateEndorsmentWithoutValidation(CreateEndorsementArgs args)
        {
            return CreateEndorsement(args, true);
        }

        /// <summary>
        /// Order: argument checks, read access, dossier rules, closed-case check, remark required,
        /// save the row, replace the types, read back. skipValidation only skips the closed-case
        /// check; access, dossier and remark checks always run.
        /// </summary>
        private EndorsementDTO CreateEndorsement(CreateEndorsementArgs args, bool skipValidation)
        {
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.NodeId).IsGreaterThan(0);
            logger.DebugFormat("Creating new endorsement for node {0}", args.NodeId);

            // Validerer om bruker har lesetilgang til noden
            if (!HasReadAccess(args.NodeId))
                throw new AccessDeniedException(_("The endorsement could not be created, because you do not have read access to the corresponding dossier or case."));

            // Sjekker om man har tilgang til å opprette en endorsement. Has to be THE USER on this dossier.
            var dossier = this.F2DossierHandler.Read(args.NodeId);
            // A non-null result means the node is a dossier, so only dossiers get the lock and
            // status rules, while case nodes skip them.
            if (dossier != null)
                this.AssertCanCreateEndorsement(args.NodeId);
            // Om hjemlet til en sak må denne ikke være lukket
            if (!skipValidation)
                ThrowIfOnClosedCase(args.NodeId);

            // Opprette endorsement
            if (args.EndorsementTypes == null || args.EndorsementTypes.Count < 1)
                throw new ValidationException(_("The endorsement needs to have a remark before it can be created."));

            // Only NodeId and Description are set; the new id comes back from Save.
            var endorsement = new Endorsement
            {
                NodeId = args.NodeId,
                Description = args.Description
            };

            var id = handler.Save(endorsement);

            this.SaveTypes(args.EndorsementTypes, id, endorsement.NodeId);

            // The result is read back from storage rather than built from the local object, so it
            // carries the saved types and the stored values.
            return ReadEndorsementDTO(id);
        }

        /// <summary>
        /// Marks the endorsement as seen
        /// </summary>
        /// <param name="args"></param>
        public void MarkEndorsementAsSeen(MarkEndorsementAsSeenArgs args)
        {
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.EndorsmentId).IsGreaterThan(0);
            logger.DebugFormat("Marking endorsment as seen. EndorsementId: {0}", args.EndorsmentId);
            // The existence check comes before the access check, so an unknown id throws an
            // ApplicationException whatever the user's access.
            Endorsement endorsement = handler.Get(args.EndorsmentId);
            if (endorsement == null)
                throw new ApplicationException($"Unable to find endorsement with id {args.EndorsmentId}");

            // Validerer om bruker har lesetilgang til noden
            if (!HasReadAccess(endorsement.NodeId))
                throw new AccessDeniedException(_("The endorsement could not be marked as seen, because you do not have read access to the corresponding dossier or case."));

            // A second mark is rejected, and the message names the user who already saw it.
            if (endorsement.IsMarkedAsSeen)
                throw new ValidationException(_("The endorsement is already marked as seen (by {0}).", endorsement.SeenByUserName));

            // Runs before anything is changed, so a stale client version leaves the endorsement
            // untouched.
            AssertLastUpdated(args.PreviousVersionLastUpdated, endorsement);

            // Marker endorsement som sett og lagrer
            endorsement.MarkAsSeen(this.CurrentUserInformation.CurrentUserId);
            handler.Save(endorsement);

            // Mark dossier as modified
            var lastModifiedHandler = new DossierLastModifiedHandler();
            // Runs only after the save succeeded; it touches the last-modified value of the
            // endorsement's node for the current user.
            lastModifiedHandler.SetLastModified(this.CurrentUserInfo, endorsement.NodeId);
        }

        /// <summary>
        /// Unlike create, update runs no closed-case check, and it applies the edit rules only when
        /// the parent node is a dossier. On cases, only read access, the remark requirement and the
        /// version check apply.
        /// </summary>
        public void UpdateEndorsement(UpdateEndorsementArgs args)
        {
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.EndorsementId).IsGreaterThan(0);
            logger.DebugFormat("Updating description and endorsementtypes for endorsement with id {0}", args.EndorsementId);

            var endorsement = handler.Get(args.EndorsementId);
            if (endorsement == null)
                throw new ApplicationException("Trying to update a non-existing endorsement");

            // Validerer om bruker har lesetilgang til noden
            if (!HasReadAccess(endorsement.NodeId))
                throw new AccessDeniedException(_("The endorsement could not be updated, because you do not have read access to the corresponding dossier or case."));

            // Sjekker om man har tilgang til å redigere en endorsement. Has to be THE USER on this dossier.
            if (endorsement.ParentNodeType == NodeTypes.EsdhDossier)
                this.AssertCanEditEndorsement(endorsement.NodeId);

            if (args.EndorsementTypes == null || args.EndorsementTypes.Count < 1)
                throw new ValidationException(_("The endorsement needs to have a remark before it can be saved."));

            // The version check follows the validation and precedes both saves, so a conflict
            // changes nothing.
            AssertLastUpdated(args.PreviousVersionLastUpdated, endorsement);

            endorsement.Description = args.Description;
            // The description is saved first, and the type set is then replaced as a whole.
            handler.Save(endorsement);

            // Change endorsement types
            SaveTypes(args.EndorsementTypes, endorsement.Id, endorsement.NodeId);
        }

        /// <summary>
        /// Throws AccessDeniedException on failure, whereas HasReadAccess below returns the same
        /// AccessRightRead result as a bool.
        /// </summary>
        private void AssertReadAccess(long nodeId)
        {
            var hasAccess = AccessHandler.AccessRightRead(nodeId, this.CurrentUserInfo);
            if (!hasAccess)
                throw new AccessDeniedException(_("The endorsement cannot be accessed because you do not have read access to the corresponding dossier or case."));
        }

        private bool HasReadAccess(long nodeId)
        {
            var hasAccess = AccessHandler.AccessRightRead(nodeId, this.CurrentUserInfo);
            return hasAccess;
        }


        /// <summary>
        /// The lock assertion throws before the status is consulted, and a missing dossier throws a
        /// plain Exception. Only a refusal from the shared logic comes back as a CanResult.
        /// </summary>
        private CanResult CanCreateEndorsementWithResult(long dossierNodeId)
        {
            NodeLockService.AssertNotLocked(dossierNodeId);
            var dossier = this.GetDossierOrThrow(dossierNodeId);
            var sharedBusinessLogic = new EndorsementSharedBusinessLogic(dossier);

            var result = sharedBusinessLogic.CanAddEndorsementWithResult(dossier.Status);
            return result;
        }

        private void AssertCanCreateEndorsement(long dossierNodeId)
        {
            var result = CanCreateEndorsementWithResult(dossierNodeId);
            // A negative result becomes a ValidationException carrying the shared logic's message.
            if (!result.Can)
                throw new ValidationException(result.Message);
        }

        /// <summary>
        /// It can still throw, because the lock and missing-dossier checks inside run as
        /// assertions.
        /// </summary>
        private bool CanCreateEndorsement(long dossierNodeId)
        {
            return CanCreateEndorsementWithResult(dossierNodeId).Can;
        }

        private CanResult CanEditEndorsementWithResult(long dossierNodeId)
        {
            NodeLockService.AssertNotLocked(dossierNodeId);
            var dossier = this.GetDossierOrThrow(dossierNodeId);
            var sharedBusinessLogic = new EndorsementSharedBusinessLogic(dossier);

            // Unlike the create rule, the edit rule is given no status argument.
            var result = sharedBusinessLogic.CanEditEndorsementWithResult();
            return result;
        }

        private void AssertCanEditEndorsement(long dossierNodeId)
        {
            var result = CanEditEndorsementWithResult(dossierNodeId);
            if (!result.Can)
                throw new ValidationException(result.Message);
        }

        /// <summary>
        /// It can throw for the same lock and missing-dossier reasons as CanCreateEndorsement.
        /// </summary>
        private bool CanEditEndorsement(long dossierNodeId)
        {
            return CanEditEndorsementWithResult(dossierNodeId).Can;
        }

        private EndorsementDTO ReadEndorsementDTO(long endorsementId)
        {
            var endorsement = this.ReadEndorsementNoAccessControl(endorsementId);
            // A missing endorsement gives null instead of a DTO.
            return endorsement?.ToDTO();
        }

        private Endorsement DecorateWithEndorsementTypes(Endorsement endorsement)
        {
            // Mutates the passed instance and returns it, so it can be used inside Select.
            endorsement.EndorsementTypes = typeHandler.GetTypesForEndorsment(endorsement.Id).ToList();

            return endorsement;
        }

        private void SaveTypes(IEnumerable<EndorsementTypeDTO> dtoTypes, long endorsementId, long nodeId)
        {
            // A null list becomes empty, which would make the type handler delete every existing
            // type and add none; both public callers reject null or empty lists first.
            var typesToSave = dtoTypes ?? Enumerable.Empty<EndorsementTypeDTO>();
            // Keeps the DTO's Id and EndorsementId; the type handler overwrites EndorsementId with
            // the target endorsement.
            var endorsementTypes = typesToSave.Select(t => new EndorsementType(t.Id, t.EndorsementId, t.EnumTypeItemId));

            typeHandler.SaveTypes(endorsementTypes, endorsementId, nodeId);
        }

        private void ThrowIfOnClosedCase(long nodeId)
        {
            // Only case and dossier nodes are checked; any other node type passes.
            switch (NodeHandler.ReadNodeType(nodeId))
            {
                // The closed status blocks creation only when status semantics are Full; under
                // other semantics, closed cases accept endorsements.
                case NodeTypes.EsdhCase:
                    {
                        // Henter saken
                        var cas = this.GetCaseOrThrow(nodeId);

                        // Om saken er lukket skal man ikke kunne kommentere
                        if (CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full && cas.Status == F2Case.CaseStatus.Closed)
                            throw new ValidationException(_("An endorsement cannot be created on the case {0} because it is closed.", cas.F2CaseNumber));

                        break;
                    }
                case NodeTypes.EsdhDossier:
                    {
                        // Henter mappa
                        var dossier = this.GetDossierOrThrow(nodeId);

                        // Om saken er lukket skal man ikke kunne kommentere
                        if (dossier.F2CaseNumber != null)
                        {
                            // A dossier with a case number is checked against its parent case,
                            // which is read without node access checks, so the rule applies even
                            // if the user cannot read the case itself.
                            var cas = this.F2CaseHandler.ReadWithoutNodeAccessChecks(dossier.parentId, false);
                            if (CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full && cas.Status == F2Case.CaseStatus.Closed)
                                throw new ValidationException(_(
                                    "An endorsement cannot be created on the dossier '{0}', because it belongs to the case {1} which is closed.", 
                                    dossier.Title, cas.F2CaseNumber));
                        }
                        break;
                    }
                // Other node types need no case check.
                default:
                    break;
            }
        }

        private F2Case GetCaseOrThrow(long caseNodeId)
        {
            // A null read is turned into a plain Exception, not a validation error.
            var cas = this.F2CaseHandler.Read(caseNodeId, false);

            if (cas == null)
                throw new Exception($"Unable to read case with nodeId {caseNodeId}");

            return cas;
        }

        private Product.F2.Common.F2Dossier GetDossierOrThrow(long dossierNodeId)
        {
            // Builds its own handler, so the lookup is independent of any earlier dossier read.
            var dossier = new F2DossierHandler().Read(dossierNodeId);

            if (dossier == null)
                throw new Exception($"Unable to find dossier with nodeId {dossierNodeId}");

            return dossier;
        }

        private void AssertLastUpdated(DateTime previousVersionLastUpdated, Endorsement currentVersion)
        {
            // Both times drop their milliseconds so that values differing only below a second
            // compare equal. Example: stored 10:00:05.700 and client 10:00:05.200 both become
            // 10:00:05 and pass. A client time of 10:00:04.900 becomes 10:00:04, which is earlier,
            // so the check throws. A client time later than the stored one also passes.
            var updatedTime = currentVersion.LastUpdated.TruncateMilliseconds();
            previousVersionLastUpdated = previousVersionLastUpdated.TruncateMilliseconds();
            logger.InfoFormat("----------------------\n previous: {0} \n current: {1}", previousVersionLastUpdated, updatedTime);
            if (previousVersionLastUpdated < updatedTime)
            {
                throw new ValidationException(_(
                    "{0} has updated this endorsement before you. " +
                    "You are not allowed to update this endorsement before getting the latest version.",
                    currentVersion.LastUpdatedByUserName));
            }
        }
    }
}
