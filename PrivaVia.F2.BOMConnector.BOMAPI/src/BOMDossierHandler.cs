/*
 * Reads and upserts BOMDossier rows by node id through a generic database handler, on behalf of
 * the current user.
 */
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.BOM;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.F2.BOMConnector.BOMAPI
{
    public class BOMDossierHandler
    {
        #region Protected fields

        protected UserInfo CurrentUser { get; set; }
        protected GenericHandler<BOMDossier> Handler { get; set; }
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(BOMDossierHandler));
        #endregion

        /// <summary>
        /// Without an argument, the current user comes from the service container.
        /// </summary>
        public BOMDossierHandler() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo) { }

        public BOMDossierHandler(UserInfo currentUser)
        {
            CurrentUser = currentUser;
            Handler = new GenericHandler<BOMDossier>();
        }

        public BOMDossier GetNullable(long dossierNodeId)
        {
            return Handler.ReadSingleNullable("NodeId = @param1", dossierNodeId);
        }

        /// <summary>
        /// The same logEntry reaches both paths. A new dossier records it as its first history
        /// line, or "Oprettet" when it is null, while an existing dossier appends it after any
        /// status-change line.
        /// </summary>
        public BOMDossier CreateOrUpdate(long nodeId, DossierBOMStatus status, string logEntry = null)
        {
            Condition.Requires(nodeId, "nodeId").IsGreaterThan(0);
            return Handler.Upsert(nodeId, () => new BOMDossier(nodeId, status, logEntry), (BOMDossier bd) => bd.Update(status, logEntry) );
        }

    }
}
