/*
 * Data access for ApprovalResponsible rows through a generic handler, plus one raw SQL update that
 * stamps the inbox date. Lookups by process id expect at most one responsible per process.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using log4net;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;


namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    internal class ApprovalResponsibleHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApprovalResponsibleHandler));
        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly GenericHandler<ApprovalResponsible> Handler;

        public ApprovalResponsibleHandler()
        {
            this.CurrentUserInformation = PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            this.Handler = new GenericHandler<ApprovalResponsible>();
        }
        public long CreateNewApprovalResponsible(ApprovalResponsible responsible)
        {
            Logger.DebugFormat("Creating new responsible for approval process with id={0}", responsible.ApprovalProcess_Id);
            return (long)this.Handler.Create(responsible);
        }

        /// <summary>
        /// Uses GetNullable, so an unknown id gives null.
        /// </summary>
        public ApprovalResponsible Get(long id)
        {
            return this.Handler.GetNullable(id);
        }

        
        /// <summary>
        /// Returns null when the process has no responsible and throws ApplicationException when it
        /// has more than one.
        /// </summary>
        public ApprovalResponsible GetFromProcessId(long processId)
        {
            var list = this.Handler.Read("ApprovalProcess_Id = @param1", processId);
            if (list != null && list.Any())
            {
                if (list.Count == 1)
                    return list.FirstOrDefault();
                else
                    throw new ApplicationException(string.Format("Found more than one responsible for the approval process with Id={0}", processId));
            }
            return null;
        }
        
        /// <summary>
        /// Matches the ApprovalProcess_Id column against the given ids rather than the primary key.
        /// </summary>
        public List<ApprovalResponsible> GetFromProcessIds(List<long> processIds)
        {
            return this.Handler.ReadFromIds(processIds, "ApprovalProcess_Id");
        }


        public void UpdateResponsible(ApprovalResponsible responsible)
        {
            Logger.DebugFormat("Updating responsible with id={0}", responsible.Id);
            this.Handler.Update(responsible);
        }

        
        /// <summary>
        /// A null responsible is ignored. The update writes the base ApprovalActor row with the
        /// database server's GETDATE() and does not change InboxDate on the object in memory.
        /// </summary>
        public void AddToInbox(ApprovalResponsible responsible)
        {
            if (responsible == null)
                return;

            var sql = "UPDATE [ApprovalActor] SET [InboxDate] = GETDATE() WHERE [Id] = @id";
            DBHandler handler = new DBHandler();
            SqlCommand command = handler.BuildCommand(sql);
            command.Parameters.AddWithValue("@id", responsible.Id);
            handler.ExecuteNonQuery(command);
        }

        public void DeleteResponsible(ApprovalResponsible responsible)
        {
            this.Handler.Delete(responsible);
        }

    }
}
