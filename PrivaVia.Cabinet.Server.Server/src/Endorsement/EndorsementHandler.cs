/*
 * Reads and saves endorsements through a GenericHandler and passes itself to it as the
 * NotificationReceiver. Its BeforeCreate and BeforeUpdate overrides check node locks and stamp the
 * audit fields. Save picks create or update from the Id and from whether a stored row exists.
 * Create and Update each raise a domain event and then write the row. The current user is read
 * once in the constructor and used for every stamp and event from this instance.
 */
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.Endorsement.DomainEvents;
using PrivaVia.Cabinet.Server.Server.NodeLock;

using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;

using PrivaVia.Product.F2.Common.Endorsements;

using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using static PrivaVia.Utility.FileLocalizer;

namespace PrivaVia.Cabinet.Server.Server.Endorsement
{
    class EndorsementHandler : NotificationReceiver
    {
        private GenericHandler<Endorsement> handler { get; set; }
        ICurrentUserInformation currentUserInformation;
        EsdhUserInfo currentUser;
        NodeLockService lockService;
        /// <summary>
        /// When true, the hooks keep the dates and users the caller supplied. The lock checks still
        /// run.
        /// </summary>
        public bool skipSettingAutomaticValues = false;


        public EndorsementHandler()
        {
            // The user is taken once here, so a long-lived instance keeps stamping this same user.
            currentUserInformation = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context;
            currentUser = currentUserInformation.CurrentUserInfo;
            string relationName = GenericHandler<Endorsement>.GetRelationName(typeof(Endorsement));
            LoggingProviderEsdhBase lp = LoggingProviderFactory.Construct(relationName, currentUser);
            handler = new GenericHandler<Endorsement>(this, lp);
            lockService = new NodeLockService();
        }

        public override void BeforeCreate(object obj)
        {
            base.BeforeCreate(obj);

            var endorsement = (Endorsement)obj;
            // The lock is checked before any field is stamped.
            lockService.AssertNotLocked(endorsement.NodeId);
            // ensure that date resolution is in seconds and not miliseconds
            var now = DateTime.Now;
            if (!skipSettingAutomaticValues)
            {
                // Cuts the time to whole seconds, e.g. 10:15:42.789 becomes 10:15:42.000. Creation
                // and last-update get the same value.
                endorsement.LastUpdated = endorsement.CreatedDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                endorsement.CreatedBy = endorsement.LastUpdatedBy = currentUserInformation.CurrentUserId;
                endorsement.CreatedByUserName = endorsement.LastUpdatedByUserName = UserHandler.GetUserName(currentUser);
            }

        }


        public override void BeforeUpdate(object obj, object original)
        {
            base.BeforeUpdate(obj, original);
            var endorsement = (Endorsement)obj;
            var originalEndorsement = (Endorsement)original;
            lockService.AssertNotLocked(endorsement.NodeId);
            // Moving an endorsement to another node checks the lock on both the new node and the
            // old one.
            if (endorsement.NodeId != originalEndorsement.NodeId)
            {
                lockService.AssertNotLocked(originalEndorsement.NodeId);
            }
            var now = DateTime.Now;
            if (!skipSettingAutomaticValues)
            {
                endorsement.LastUpdated = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                endorsement.LastUpdatedBy = currentUserInformation.CurrentUserId;
                endorsement.LastUpdatedByUserName = UserHandler.GetUserName(currentUserInformation.CurrentUserInfo);
            }

        }

        /// <summary>
        /// Id 0 creates a new row and returns its new id. A positive Id updates the row when it
        /// exists and returns that Id. If no row exists, it creates one and returns the id from
        /// Create, e.g. Id 57 with no stored row comes back with a fresh id. A negative Id fails
        /// the precondition.
        /// </summary>
        public long Save(Endorsement endorsement)
        {
            Condition.Requires(endorsement).IsNotNull();
            Condition.Requires(endorsement.Id).IsGreaterOrEqual(0);
            long resultId = endorsement.Id;
            // Save new Endorsement
            if (resultId == 0)
            {
                resultId = this.Create(endorsement);
            }
            // Update existing Endorsement
            else
            {
                // Costs one extra read per save only to decide between update and create.
                var persistedEndorsement = this.Get(endorsement.Id);
                if (persistedEndorsement != null)
                {
                    this.Update(endorsement);
                }
                else
                {
                    resultId = this.Create(endorsement);
                }
            }

            return resultId;
        }

        public Endorsement Get(long endorsementId)
        {
            // Returns null when no row has that id.
            return handler.GetNullable(endorsementId);
        }

        /// <summary>
        /// Hides the base Create. The event is raised before the row is written.
        /// </summary>
        private new long Create(Endorsement endorsement)
        {
            // raise created domain event
            PrivaVia.Utility.DomainEvents.Raise(new EndorsementCreatedDomainEvent(this.currentUser, endorsement));
            return (long)handler.Create(endorsement);
        }

        private void Update(Endorsement endorsement)
        {
            // raise updated domain event
            PrivaVia.Utility.DomainEvents.Raise(new EndorsementUpdatedDomainEvent(this.currentUser, endorsement));
            handler.Update(endorsement);
        }

        public List<Endorsement> GetEndorsementsForNode(long nodeId)
        {
            // Returns every endorsement whose NodeId matches, with the id passed as a query
            // parameter.
            return handler.Read("NodeId = @nodeId", new { nodeId }, -1, null);
        }
    }
}
