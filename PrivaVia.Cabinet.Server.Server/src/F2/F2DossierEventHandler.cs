/*
 * Stores dossier events (node, event type, document id, time) through a generic handler, and
 * checks whether a dossier has an event of some type for a document outside a given set. Both
 * constructors end in the one that takes the user's info, which names the handler's logging
 * provider.
 */
using System;
using System.Collections.Generic;
using CuttingEdge.Conditions;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class F2DossierEventHandler
    {
        private readonly EsdhUserInfo UserInfo;
        private readonly GenericHandler<F2DossierEvent> Handler;


        /// <summary>
        /// Uses the current user's info from the container, so callers need no user of their own.
        /// </summary>
        public F2DossierEventHandler() : this(PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        {

        }

        public F2DossierEventHandler(EsdhUserInfo userInfo)
        {
            UserInfo = userInfo;

            string relationName = GenericHandler<F2DossierEvent>.GetRelationName(typeof(F2DossierEvent));

            // The logging provider gets the relation name of F2DossierEvent and the given user.
            this.Handler = new GenericHandler<F2DossierEvent>(null, LoggingProviderFactory.Construct(relationName, UserInfo));
        }

        public F2DossierEvent Create(long nodeId, F2DossierEvent.F2DossierEventTypes eventType, int docId)
        {
            var item = new F2DossierEvent { NodeId = nodeId, EventType = eventType, DocId = docId, EventTime = DateTime.Now};
            // The new Id comes back from the handler, so the returned item carries it.
            item.Id = (int)Handler.Create(item);
            return item;
        }

        /// <summary>
        /// Return true if there is an other docid registered with the event.
        /// </summary>
        public bool ExistsEventForOtherDocId(long dossierNodeId, F2DossierEvent.F2DossierEventTypes eventType,
            IReadOnlyList<int> docIds)
        {
            // The NOT IN list below always starts with @docId0, so at least one id is required.
            Condition.Requires(docIds, "docIds").IsNotEmpty();

            var param = new Dictionary<string, object>
                            {
                                {"@dossierNodeId", dossierNodeId },
                                {"@eventType", eventType },
                            };
            // Each id gets its own parameter, for example [5, 9] gives @docId0 = 5 and @docId1 =
            // 9.
            for (int i = 0; i < docIds.Count; i++)
                param.Add("@docId" + i, docIds[i]);

            string where = "[nodeId] = @dossierNodeId AND [EventType] = @eventType AND [docId] NOT IN (@docId0";
            // For [5, 9] this ends as "NOT IN (@docId0, @docId1)".
            for (int i = 1; i < docIds.Count; i++)
                where += ", @docId" + i;
            where += ")";
            // Any result other than zero counts as a match.
            return Handler.ExistsWhere(where, param) != 0;
        }
    }
}
