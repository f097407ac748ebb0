/*
 * Stores, reads and deletes the single quality stamp kept per case, keyed by the case node id, and
 * writes each change to LogDB and a debug log. The current user is captured when the handler is
 * built and used for the stamp's creator and for all audit entries. Save creates the stamp when
 * none exists for the case and otherwise replaces only its description.
 */
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;
using System;

namespace PrivaVia.Cabinet.Server.Server.QualityStamp
{
    class QualityStampHandler
    {
        private EsdhUserInfo currentUser;
        private readonly ILog logger;

        private GenericHandler<QualityStamp> handler { get; set; }

        public QualityStampHandler()
        {
            this.handler = new GenericHandler<QualityStamp>();
            // Read once here. An instance keeps acting for the user who was current when it was
            // built.
            this.currentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            logger = LogManager.GetLogger(typeof(QualityStampHandler));
        }

        private void Create(QualityStamp stamp)
        {
            // The case node id doubles as the stamp's key, so each case can hold at most one
            // stamp.
            QualityStamp existing = this.handler.GetNullable(stamp.CaseNodeId);
            if (existing == null)
            {
                this.handler.Create(stamp);
                LogDB.WriteQualityStampCreated(this.currentUser, stamp.CaseNodeId);
                logger.DebugFormat("QualityStamp created on case: {0} by {1}", stamp.CaseNodeId, this.currentUser.Username);
            }
            else
            {
                // Only the description changes. The original creator and creation data stay on the
                // existing row.
                existing.SetDescription(stamp.Description);
                handler.Update(existing);
                LogDB.WriteQualityStampDescriptionChanged(this.currentUser, stamp.CaseNodeId);
                logger.DebugFormat("QualityStamp updated on case: {0} by {1}", stamp.CaseNodeId, this.currentUser.Username);
            }
        }

        public void Save(long caseNodeId, String description)
        {
            Save(new QualityStamp(caseNodeId, description, this.currentUser.Username));
        }

        private void Save(QualityStamp stamp)
        {
            Create(stamp);
        }

        public QualityStamp Get(long caseNodeId)
        {
            QualityStamp qs = this.handler.GetNullable(caseNodeId);
            return qs;
        }

        public void Delete(long caseNodeId)
        {
            // Deletes by id and logs the deletion even when no stamp existed for the case.
            this.handler.DeleteById(caseNodeId);
            LogDB.WriteQualityStampDeleted(this.currentUser, caseNodeId);
        }
    }
}
