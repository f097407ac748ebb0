/*
 * Reads, creates, updates and deletes approver rows through a GenericHandler<Approver>, looking
 * them up by id, by secretariat id or by approval step id. TouchLastUpdated and
 * ResetCurrentApprovalDecision load a row, change it through the Approver's own method, and write
 * it back. AddToInbox and ClearCommentsForApprovalActors do not use the generic handler. They
 * build raw SQL against the ApprovalActor table and run it through a new DBHandler.
 */
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.v2;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using CPort.Domain;
using log4net;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess;

internal class ApproverHandler
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ApproverHandler));

    private readonly ICurrentUserInformation CurrentUserInformation =
        ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;

    private readonly GenericHandler<Approver> Handler;

    public ApproverHandler()
    {
        Handler = new GenericHandler<Approver>();
    }

    public long CreateNewApprover(Approver approver)
    {
        Logger.DebugFormat("Creating new approver for step with id={0}", approver.ApprovalStepId);
        // The unboxing cast works only if Create returns a boxed long. Any other numeric type
        // throws InvalidCastException here.
        return (long)Handler.Create(approver);
    }

    public Approver Get(long id)
    {
        return Handler.GetNullable(id);
    }

    public Approver GetFromSecretariatId(long secretariatId)
    {
        // Asks for at most one row. The null-conditional gives null if Read returns null, and
        // FirstOrDefault gives null if no row matches.
        return Handler.Read("SecretariatId = @SecretariatId", new { SecretariatId = secretariatId }, 1)?.FirstOrDefault();
    }

    public List<Approver> GetApprovers(long approvalStepId)
    {
        // Passes -1 as the count argument, where GetFromSecretariatId passes 1.
        return Handler.Read("ApprovalStepId = @ApprovalStepId", new { ApprovalStepId = approvalStepId }, -1);
    }

    public List<Approver> GetApproversByStepIds(List<long> stepIds)
    {
        return Handler.ReadFromIds(stepIds, "ApprovalStepId");
    }

    public void RemoveApprover(Approver approver)
    {
        Logger.DebugFormat("Removing approver with id={0}", approver.Id);

        // delete from DB its deleted. if you want to use logging to see the history, change to Handler.Update. But if we set all the old data to something deleted..
        Handler.DeleteById(approver.Id);
    }

    public void UpdateApprover(Approver approver)
    {
        Logger.DebugFormat("Updating approver with id={0}", approver.Id);

        Handler.Update(approver);
    }
    
    public void TouchLastUpdated(long approverId)
    {
        var approver = Get(approverId);
        // The change is made in memory only. It is saved by the UpdateApprover call that follows.
        approver.TouchLastUpdated();
        UpdateApprover(approver);
    }

    public void ResetCurrentApprovalDecision(long approverId)
    {
        var approver = Handler.Get(approverId, true);
        approver.ResetCurrentApprovalDecision();

        Handler.Update(approver);
    }

    /// <summary>
    /// Sets the inbox date of the approver to the current time.
    /// </summary>
    /// <param name="approver"></param>
    public void AddToInbox(Approver approver)
    {
        // A null approver is ignored, and no SQL is run.
        if (approver != null)
        {
            // GETDATE() takes the time from the database server's clock, not from the application
            // server's clock.
            string text =
                "UPDATE [ApprovalActor] SET [InboxDate] = GETDATE() WHERE [Id] = @Id";
            DBHandler dbHandler = new DBHandler();
            var cmd = dbHandler.BuildCommand(text);
            cmd.Parameters.AddWithValue("@Id", approver.Id);
            dbHandler.ExecuteNonQuery(cmd);
        }
    }

    public void DeleteApproversOnStep(long stepId)
    {
        //just do this explicitly to avoid missing something later
        Handler.Delete("ApprovalStepId = @param1", stepId);
    }

    /// <summary>
    /// Sets the comments to NULL for an approvalActor.. just to make sure we remove an approvalDecision.
    /// </summary>
    /// <param name="approvalActorIds"></param>
    public void ClearCommentsForApprovalActors(List<long> approvalActorIds)
    {
        // The early return is needed because an empty list would produce "IN ()", which is not
        // valid SQL.
        if (approvalActorIds.IsNullOrEmpty()) return;
        // The ids are written straight into the SQL text, not bound as parameters. For example,
        // [3, 7] becomes "3, 7", which gives "WHERE [ID] IN (3, 7)".
        var ids = string.Join(", ", approvalActorIds);


        string text =
            $"UPDATE [ApprovalActor] SET [COMMENT] = NULL WHERE [ID] IN ({ids})";
        DBHandler dbHandler = new DBHandler();
        var cmd = dbHandler.BuildCommand(text);
        dbHandler.ExecuteNonQuery(cmd);
    }
}
