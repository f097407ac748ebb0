/*
 * Reads and writes F2ManagerCase rows through a GenericHandler. Create, Save and SaveCompleted
 * raise F2ManagerCaseChangedDomainEvent, which F2ManagerMeetingMessageHandler turns into a bus
 * message. Save inserts when the row is new or missing and otherwise overwrites it, and
 * SaveCompleted changes only the activity and visibility fields. SaveToBeRatedIds rewrites the
 * rated-id list without raising an event.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2Manager;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    public class F2ManagerCaseHandler
    {
        private GenericHandler<F2ManagerCase> Handler { get; set; }
        /// <summary>
        /// Resolved once by the field initializer when the handler is built, so every event this
        /// instance raises names that user, even if the current user context changes later.
        /// </summary>
        private EsdhUserInfo CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
        public F2ManagerCaseHandler()
        {
            Handler = new GenericHandler<F2ManagerCase>();
        }

        public F2ManagerCase Get(long id)
        {
            return Handler.Get(id);
        }

        public List<F2ManagerCase> GetFromCaseNodeId(long caseNodeId)
        {
            return Handler.Read("CaseNodeId = @caseNodeId", new { caseNodeId });
        }

        public List<F2ManagerCase> GetFromMeetingId(long meetingId)
        {
            return Handler.Read("MeetingId = @meetingId", new { meetingId });
        }

        public long Create(F2ManagerCase f2mc)
        {
            // The event is raised only after the insert returns, so if Create throws, no event is
            // raised.
            long id = (long)Handler.Create(f2mc);
            PrivaVia.Utility.DomainEvents.Raise(new F2ManagerCaseChangedDomainEvent(CurrentUser, f2mc));
            return id;
        }

        public long Save(F2ManagerCase f2mc)
        {
            // An Id of 0 marks a case not yet stored. An Id whose row is gone is also inserted as
            // new rather than updated.
            if (f2mc.Id == 0L)
            {
                return Create(f2mc);
            }
            F2ManagerCase current = Get(f2mc.Id);
            if (current == null)
            {
                return Create(f2mc);
            }
            Handler.Update(f2mc);
            PrivaVia.Utility.DomainEvents.Raise(new F2ManagerCaseChangedDomainEvent(CurrentUser, f2mc));
            return f2mc.Id;
        }

        public long SaveCompleted(F2ManagerCase f2mc)
        {
            if (f2mc.Id == 0L)
            {
                throw new ApplicationException($"Could not find case for meeting {f2mc.Id}");
            }
            F2ManagerCase current = Get(f2mc.Id);
            if (current == null)
            {
                throw new ApplicationException($"Could not find case for meeting {f2mc.Id}");
            }
            // Only these three fields are copied onto the stored row, so every other column keeps
            // its stored value whatever the caller's object holds.
            current.Active = f2mc.Active;
            current.VisibleStartDate = f2mc.VisibleStartDate;
            current.VisibleEndDate = f2mc.VisibleEndDate;
            Handler.Update(current);
            PrivaVia.Utility.DomainEvents.Raise(new F2ManagerCaseChangedDomainEvent(CurrentUser, current));
            return f2mc.Id;
        }

        public void SaveToBeRatedIds(long id, List<long> dossierNodeIdList)
        {
            F2ManagerCase curr = Get(id);
            // Cleared first so that a null or empty list stores "" instead of keeping the old ids;
            // for ids 3 and 7 Hashize gives "#3#7#".
            curr.ToBeRatedIds = "";
            if (dossierNodeIdList != null && dossierNodeIdList.Count > 0)
            {
                curr.ToBeRatedIds = F2ManagerHandlerUtil.Hashize(dossierNodeIdList);
            }
            Handler.Update(curr);
        }

    }
}
