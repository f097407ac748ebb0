/*
 * Wraps a generic data handler for approval process records and looks them up by dossier node id
 * or by process id. Create and update raise domain events that carry the current user's info, and
 * the constructor resolves that user context once from the object container. Create reads the new
 * row back by its id before returning it. Delete passes straight to the data handler and raises no
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.DomainEvents;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    internal class ApprovalProcessHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApprovalProcessHandler));
        private static readonly LocalizeFormatDelegate _ = (input, args) => FileLocalizer.Default.Localize(input, args);
        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly GenericHandler<Cabinet.Server.Server.ApprovalProcess.ApprovalProcess> Handler;

        public ApprovalProcessHandler()
        {
            // The user context is resolved once per handler instance, and each event reads
            // CurrentUserInfo from it at the moment it is raised.
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            Handler = new GenericHandler<Cabinet.Server.Server.ApprovalProcess.ApprovalProcess>();
        }

        /// <summary>
        /// Does the same lookup as GetApprovalProcessByNodeId, but a missing process is logged and
        /// becomes a MissingResourceException. Its localized message also covers the case where the
        /// caller has no access.
        /// </summary>
        public Cabinet.Server.Server.ApprovalProcess.ApprovalProcess GetApprovalProcessByNodeIdThrows(long dossierNodeId)
        {
            var process = GetApprovalProcessByNodeId(dossierNodeId);
            if (process == null)
            {
                Logger.Error($"The approval process assoicated with Dossier NodeId: '{dossierNodeId}', could not be found.");
                throw new MissingResourceException(_("The approval process does not exist or you do not have access to it"));
            }
            return process;
        }

        public Cabinet.Server.Server.ApprovalProcess.ApprovalProcess GetApprovalProcessByNodeId(long dossierNodeId)
        {
            // The node id is passed as a bound parameter rather than concatenated into the filter
            // text.
            var processes = Handler.Read("DossierNodeId = @param1", dossierNodeId);
            if (processes != null && processes.Any())
            {
                // A dossier may have at most one process: no match returns null, and two or more
                // matches throw.
                if (processes.Count != 1)
                    throw new ApplicationException(string.Format("Found more than one approval process for dossier with nodeid={0}", dossierNodeId));

                return processes[0];
            }
            return null;
        }

        /// <summary>
        /// Matches on the DossierNodeId column, not on the process primary key.
        /// </summary>
        public List<Cabinet.Server.Server.ApprovalProcess.ApprovalProcess> GetApprovalProcessesByNodeId(List<long> dossierNodeIds)
        {
            return Handler.ReadFromIds(dossierNodeIds, "DossierNodeId");
        }
        public Cabinet.Server.Server.ApprovalProcess.ApprovalProcess Get(long approvalProcessId, bool useLock = false)
        {
            return Handler.Get(approvalProcessId, useLock);
        }

        public Cabinet.Server.Server.ApprovalProcess.ApprovalProcess CreateApprovalProcess(long dossierNodeId, bool isImmutable)
        {
            Logger.DebugFormat("Creating approval process for dossier with NodeId={0}", dossierNodeId);

            var process = new Cabinet.Server.Server.ApprovalProcess.ApprovalProcess(dossierNodeId, isImmutable);
            // Create returns the new key as an object, so it is cast to long for the event and for
            // the read-back.
            var processId = (long)Handler.Create(process);

            // The event is raised only after the insert, so it can carry the generated process id.
            PrivaVia.Utility.DomainEvents.Raise(new ApprovalProcessCreatedDomainEvent(CurrentUserInformation.CurrentUserInfo, processId, dossierNodeId));

            return Get(processId); // Create instance from db, in order to have populated navigation properties
        }

        public void UpdateApprovalProcess(Cabinet.Server.Server.ApprovalProcess.ApprovalProcess process)
        {
            Logger.DebugFormat("Updating approvalprocess, id={0}", process.Id);

            Handler.Update(process);

            // The update event carries only the dossier node id, not the process id.
            PrivaVia.Utility.DomainEvents.Raise(new ApprovalProcessUpdatedDomainEvent(CurrentUserInformation.CurrentUserInfo, process.DossierNodeId));
        }
        /// <summary>
        /// Unlike create and update, this raises no domain event.
        /// </summary>
        public void Delete(Cabinet.Server.Server.ApprovalProcess.ApprovalProcess process)
        {
            Handler.Delete(process);
        }
    }
}
