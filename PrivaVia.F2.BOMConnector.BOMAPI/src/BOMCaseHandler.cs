/*
 * Reads and stores BOMCase rows through a generic database handler. CreateOrUpdate creates a case
 * the first time a node is reported and updates it afterwards.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using System;
using PrivaVia.Castle;
using CuttingEdge.Conditions;

namespace PrivaVia.F2.BOMConnector.BOMAPI
{
    public class BOMCaseHandler
    {
        #region Protected fields

        protected UserInfo CurrentUser { get; set; }
        protected GenericHandler<BOMCase> Handler { get; set; }
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(BOMCaseHandler));
        #endregion

        /// <summary>
        /// Without an argument, the current user is resolved from the service container and kept in
        /// CurrentUser.
        /// </summary>
        public BOMCaseHandler() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        { }

        public BOMCaseHandler(UserInfo currentUser)
        {
            CurrentUser = currentUser;
            Handler = new GenericHandler<BOMCase>();
        }

        public BOMCase GetNullable(long nodeId)
        {
            // The node id is passed as the @param1 parameter of the filter rather than written
            // into the filter text.
            return Handler.ReadSingleNullable("NodeId = @param1", nodeId);
        }

        public BOMCase CreateOrUpdate(long nodeId, string status, string phase, string initiative, DateTime? deadline, string caseWorkerName, string caseWorkerEMail, string caseWorkerPhoneNumber)
        {
            // Only nodeId is checked here. The other arguments are validated inside the BOMCase
            // constructor or BOMCase.Update, depending on which lambda Upsert invokes.
            Condition.Requires(nodeId, "nodeId").IsGreaterThan(0);

            var bomCase = Handler.Upsert(nodeId,
                () => new BOMCase(nodeId, status, phase, initiative, deadline, caseWorkerName, caseWorkerEMail, caseWorkerPhoneNumber),
                bc => bc.Update(status, phase, initiative, deadline, caseWorkerName, caseWorkerEMail, caseWorkerPhoneNumber));
            return bomCase;
        }

        public void Update(BOMCase c)
        {
            Condition.Requires(c, "c").IsNotNull();
            Handler.Update(c);
        }
    }
}
