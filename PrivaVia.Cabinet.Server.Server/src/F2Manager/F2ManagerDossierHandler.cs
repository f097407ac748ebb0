/*
 * Reads, saves and deletes F2ManagerDossier rows through a GenericHandler, and narrows them to the
 * dossiers F2DossierHandler lists for a case. The accessible-entry methods fetch rows by case or
 * by meeting, then keep only rows whose DossierNodeId is among those dossiers. No method here
 * raises a domain event. The bulk meeting delete instead calls AccessHandler for each removed
 * dossier.
 */
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2Manager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    public class F2ManagerDossierHandler
    {
        /// <summary>
        /// Resolved from the container on every access, so each call sees the user context current
        /// at that moment.
        /// </summary>
        public ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }
        private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
        private EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

        private GenericHandler<F2ManagerDossier> Handler { get; set; }
        public F2ManagerDossierHandler()
        {
            Handler = new GenericHandler<F2ManagerDossier>();
        }

        public F2ManagerDossier Get(long id)
        {
            return Handler.Get(id);
        }

        public List<F2ManagerDossier> GetEntriesAccessibleToUserForCase(long caseNodeId)
        {
            List<F2ManagerDossier> dossierEntriesForCase = GetFromCaseNodeId(caseNodeId);
            List<long> ids = GetAccessibleDossierNodeIds(caseNodeId);
            return dossierEntriesForCase.FindAll(elem => ids.Contains(elem.DossierNodeId));
        }

        public List<F2ManagerDossier> GetEntriesAccessibleToUserForMeeting(long meetingId, long caseNodeId)
        {
            List<F2ManagerDossier> dossierEntriesForMeeting = GetFromMeetingId(meetingId); 
            // The meeting's rows are filtered by the dossiers of caseNodeId, so rows of this
            // meeting whose dossier is not listed for that case are left out.
            List<long> ids = GetAccessibleDossierNodeIds(caseNodeId);
            return dossierEntriesForMeeting.FindAll(elem => ids.Contains(elem.DossierNodeId));
        }

        public List<F2ManagerDossier> GetFromDossierNodeId(long dossierNodeId)
        {
            return Handler.Read("DossierNodeId = @dossierNodeId", new { dossierNodeId });
        }

        public long Create(F2ManagerDossier f2md)
        {
           return (long)Handler.Create(f2md);
        }

        public void DeleteById(long id)
        {
            Handler.DeleteById(id);
        }

        public void DeleteByDossierNodeId(long  dossierNodeId)
        {
            Handler.Delete(whereClause: "DossierNodeId = @param1", parameters: new object[] { dossierNodeId });
        }

        public long Save(F2ManagerDossier f2md)
        {
            // A new row (Id 0), or an Id with no stored row, is inserted; otherwise the whole
            // object overwrites the stored row.
            if (f2md.Id == 0L)
            {
                return  Create(f2md); 
            }

            F2ManagerDossier current = Get(f2md.Id);
            if (current == null)
            {
                return Create(f2md);
            }

            Handler.Update(f2md);
            return f2md.Id;
        }


        public void DeleteEntriesAccessibleToUserForMeeting(long meetingId, long caseNodeId)
        {
            List<long> ids = GetAccessibleDossierNodeIds(caseNodeId);
            // With no ids the IN list would be "()", which SQL rejects, so in that case nothing is
            // read or deleted.
            if (ids.Count > 0)
            {
                // Ids 5 and 9 give "(5,9)"; the values are longs, so they format as plain numbers
                // in the clause.
                string idsString = "(" + string.Join(",", ids) + ")";
                string whereClause = String.Format("MeetingId = {0} and CaseNodeId = {1} and DossierNodeId in {2}", meetingId, caseNodeId, idsString);
                // The rows are read with the same clause before the delete, so their dossier nodes
                // are still known afterwards for the access update.
                List<F2ManagerDossier> dossierEntriesForMeeting = Handler.Read(whereClause);
                Handler.Delete(whereClause);
                if (dossierEntriesForMeeting != null)
                {
                    foreach (var entry in dossierEntriesForMeeting)
                    {
                        AccessHandler.UpdateDossierNodeAccess(entry.DossierNodeId);
                    }
                }
            }
        }

        private List<F2ManagerDossier> GetFromMeetingId(long meetingId)
        {
            return Handler.Read("MeetingId = @meetingId", new { meetingId });
        }


        private List<F2ManagerDossier> GetFromCaseNodeId(long caseNodeId)
        {
            return Handler.Read("CaseNodeId = @caseNodeId", new { caseNodeId });
        }

        private List<long> GetAccessibleDossierNodeIds(long caseNodeId)
        {
            // Node ids of the dossiers F2DossierHandler lists for the case; they serve as the
            // filter for every accessible-entry method.
            var cList = new F2DossierHandler().GetCaseDossierList(caseNodeId, -1);
            return cList.Select(d => d.NodeId).ToList();
        }

    }
}
