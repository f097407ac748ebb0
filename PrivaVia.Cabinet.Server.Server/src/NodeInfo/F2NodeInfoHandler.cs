/*
 * Reads, writes and deletes F2NodeInfo rows on behalf of one user. The GenericHandler is built
 * with this instance as its notification receiver, so its reads call back AfterRead and
 * AfterReadList. Those hooks turn the stored XML description back into a LazyLocalizedString.
 * CreateNewNodeInfo runs inside ExecuteInSeperateTransaction and looks for rows with the same
 * node, document id and type: exactly one match is updated in place, and otherwise a new row is
 * inserted. Deletes that remove rows, and creates that complete, raise domain events carrying the
 * user info given to the constructor.
 */
using System;
using System.Data.SqlClient;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Log;
using PrivaVia.Utility;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using System.Data;
using PrivaVia.Castle;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Localization;
using System.Linq;
using PrivaVia.Functional;

namespace PrivaVia.Cabinet.Server.Server.NodeInfo
{
  public class F2NodeInfoHandler : NotificationReceiver
  {
    private static readonly ILog logger = LogManager.GetLogger(typeof(F2NodeInfoHandler));
    /// <summary>
    /// Receives this instance so the read hooks below run for every row it loads.
    /// </summary>
    private GenericHandler<F2NodeInfo> handler;
    private static readonly LazyLocalizeFormatDelegate __ = LazyLocalizedString.New;

    private EsdhUserInfo userInfo;

    /// <summary>
    /// Takes the user from the current-user service resolved through the container.
    /// </summary>
    public F2NodeInfoHandler()
      : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
    {
    }

    public F2NodeInfoHandler(EsdhUserInfo userInfo)
    {
      this.userInfo = userInfo;
      this.handler = new GenericHandler<F2NodeInfo>(this);
    }

    /// <summary>
    /// Objects of any other type are passed to the base hook only.
    /// </summary>
    public override void AfterRead(object obj)
    {
      base.AfterRead(obj);
      var nodeInfo = obj as F2NodeInfo;

      if (nodeInfo == null) return;

      DeserializeDescription(nodeInfo);
    }


    /// <summary>
    /// Only a List&lt;F2NodeInfo&gt; is processed; other list types are left as read.
    /// </summary>
    public override void AfterReadList(object objectList)
    {
      base.AfterReadList(objectList);

      var nodeInfos = objectList as List<F2NodeInfo>;

      if (nodeInfos == null) return;

      nodeInfos.ForEach(DeserializeDescription);
    }

    private static void DeserializeDescription(
      F2NodeInfo nodeInfo)
    {
      if (nodeInfo == null) return;

      // If deserialization fails, the error text is logged and also becomes the Description, so
      // callers still receive text.
      LazyLocalizedStringXmlSerializer
        .Deserialize(nodeInfo.SerializedDescription)
        .OnSuccess(localizedString => nodeInfo.Description = localizedString)
        .OnFailure(result =>
        {
          var message = __(result.Error.Message);
          logger.Error($"Error deserializing {nameof(F2NodeInfo)}.{nameof(F2NodeInfo.SerializedDescription)}: {message.Unlocalized}");
          nodeInfo.Description = message;
        });
    }

    /// <summary>
    /// Builds a filter on node and document id, and adds the type condition only when a type is
    /// given. Without a type, every type for that node and document id matches.
    /// </summary>
    internal List<F2NodeInfo> GetDossierInfoTypeForUserInternal(long nodeId, int? userDocId, NodeInfoTypes? type)
    {
       var parameters = new Dictionary<string, object>
       {
         ["@NodeId"] = nodeId,
         ["@userDocId"] = userDocId == null ? DBNull.Value : (object)userDocId.Value,
         ["@nodeInfoType"] = type
       };

      string filter = @"     nodeid = @NodeId
                        and DocId = @userDocId";
      if (type != null)
        filter += " and NodeInfoType = @nodeInfoType";

      var res = this.handler.Read(filter, parameters);

      return res;
    }

    public List<NodeInfoDTO> GetDossierInfoTypeForUser(long nodeId, int? userDocId, NodeInfoTypes? type) =>
      GetDossierInfoTypeForUserInternal(nodeId, userDocId, type)
      .Select(ni => ni.ToDTO())
      .ToList();

    /// <summary>
    /// Returns an empty list when the user has no read right on the node. Otherwise it returns the
    /// node's rows that have no document id, that belong to the user's id or the user's
    /// organization id, and all Alert rows whatever their document id.
    /// </summary>
    public List<F2NodeInfo> GetUserInfosForDossierInternal(long nodeId)
    {
      if (AccessHandler.AccessRightRead(
        nodeId,
        this.userInfo,
        AccessHandler.GetAccessDimension(this.userInfo)))
      {
         var parameters = new Dictionary<string, object>();

         int userDocId = UserHandler.GetUserId(this.userInfo);

         parameters.Add("@nodeId", nodeId);
         parameters.Add("@docId", userDocId);
         parameters.Add("@orgDocId", userInfo.OrganizationId);

         // The Alert type is written into the filter as its integer value.
         var res = this.handler.Read(
          " NodeId = @nodeId and (DocId is null or DocId = @DocId or DocId=@orgDocId or NodeInfoType= " +
          ((int)NodeInfoTypes.Alert).ToString() + " )",
          parameters);

        return res;
      }
      return new List<F2NodeInfo>(0);
    }

    public List<NodeInfoDTO> GetUserInfosForDossier(long nodeId) =>
      GetUserInfosForDossierInternal(nodeId)
      .Select(ni => ni.ToDTO())
      .ToList();

    public bool DeleteNodeInfoForNode(long nodeId, int? docId, NodeInfoTypes? affectedType)
    {
      string sql = "DELETE FROM F2NodeInfo WHERE NodeId = @id";

      if (affectedType != null)
        sql += " and NodeInfoType = @type";
      if (docId != null)
        sql += " and DocId = @DocId";

      DBHandler db = new DBHandler();
      var command = db.BuildCommand(sql);
      command.Parameters.Add("@id", SqlDbType.BigInt, 8).Value = nodeId;

      if (affectedType != null)
        command.Parameters.Add("@type", SqlDbType.Int, 4).Value = affectedType.Value;
      if (docId != null)
        command.Parameters.Add("@DocId", SqlDbType.Int, 4).Value = docId.Value;

      bool res = db.ExecuteNonQuery(command) > 0;
      if (res)
        PrivaVia.Utility.DomainEvents.Raise(new NodeInfoDeletedDomainEvent(this.userInfo, nodeId));

      return res;
    }

    /// <summary>
    /// Needs a party with both NodeId and DocId, and returns false otherwise. A typed party maps to
    /// an info type, and any party type outside the three listed returns false without deleting.
    /// The affectedType argument is used only when the party has no type.
    /// </summary>
    public bool DeleteNodeInfoForParty(EsdhPartyWithId party, NodeInfoTypes? affectedType)
    {
      if (party is object && party.NodeId != null && party.DocId != null)
      {
        NodeInfoTypes? type = null;

        if (party.Type != null)
        {
          switch (party.Type)
          {
            case PartyType.CaseEmployeeMajor: type = NodeInfoTypes.EmployeeMajor; break;
            case PartyType.Organization: type = NodeInfoTypes.Organization; break;
            case PartyType.CasePersonalResources: type = NodeInfoTypes.PersonalResource; break;
            default: return false; //if party isn't a employee, organization or personalresource there shouldn't be a notation
          }
        }
        else
        {
          type = affectedType;
        }

        string sql = @"DELETE FROM F2NodeInfo
            WHERE NodeId = @id and DocId=@DocId";
        if (type != null)
          sql += " and NodeInfoType=@type";

        DBHandler db = new DBHandler();
        var command = db.BuildCommand(sql);
        command.Parameters.Add("@id", SqlDbType.BigInt, 8).Value = party.NodeId;
        command.Parameters.Add("@DocId", SqlDbType.Int, 4).Value = party.DocId;
        // The parameter is always bound, as DBNull when no type applies, even when the SQL has no
        // type condition.
        command.Parameters.Add("@type", SqlDbType.Int, 4).Value = type == null ? DBNull.Value : (object)type;
        int modifications = db.ExecuteNonQuery(command);

        if (modifications > 0)
        {
          PrivaVia.Utility.DomainEvents.Raise(new NodeInfoDeletedDomainEvent(this.userInfo, party.NodeId.Value));
          return true;
        }
        else
        {
          return false;
        }
      }

      return false;
    }

    public delegate void TransactionExecuter(DBHandler db);
    /// <summary>
    /// Without the global connection, runs the delegate on its own transaction, commits on success,
    /// rolls back on failure and closes the connection in finally. With the global connection it
    /// only opens the db, and neither commits, rolls back nor closes it. Any exception is logged at
    /// debug level and rethrown.
    /// </summary>
    public static void ExecuteInSeperateTransaction(TransactionExecuter e)
    {
      DBHandler db = new DBHandler(!DBHandler.UseGlobalConnection);

      SqlTransaction transaction = null;
      if (DBHandler.UseGlobalConnection == false)
        transaction = db.StartTransactionWithCurrentIsolationLevel();
      else
        db.Open();
      try
      {
        e(db);
        if (!DBHandler.UseGlobalConnection && db.HasTransaction())
          db.Commit();
      }
      catch (System.Exception x)
      {
        logger.Debug("ExecuteInSeperateTransaction failed", x);
        if (!DBHandler.UseGlobalConnection && db.HasTransaction())
        {
          try
          {
            db.Rollback();
          }
          // catch all exceptions, because it won't rollback if the transaction is already rolled back or timed out
          // catching all seems like a bad solution, but in fact, seen from the outside, it makes no difference, and it solves the problem
          // where the exception thrown is hidden by another exception.
          catch (System.Exception) { }
        }
        // Rethrows with the original stack after any rollback attempt.
        throw;
      }
      finally
      {
        if (DBHandler.UseGlobalConnection == false)
          db.Close();
      }
    }

    /// <summary>
    /// The constructor throws on a null infoFrom or description before any database work starts.
    /// </summary>
    public long CreateNewNodeInfo(long nodeId, int? infoForDocId, Product.F2.Common.NodeInfoTypes infoType, string infoFrom, LazyLocalizedString description)
    {
      F2NodeInfo nodeInfo = new F2NodeInfo(nodeId, infoForDocId, infoType, infoFrom, description);
      return CreateNewNodeInfo(nodeInfo);
    }

    public long CreateNewNodeInfo(F2NodeInfo nodeInfo)
    {

      ExecuteInSeperateTransaction(delegate (DBHandler db)
      {
        // The lookup runs through the generic handler, which is a different object from the db
        // passed to the delegate.
        List<F2NodeInfo> simularTypes = GetDossierInfoTypeForUserInternal(nodeInfo.NodeId, nodeInfo.DocId, nodeInfo.NodeInfoType);

        // Exactly one match is updated. Zero matches, or two or more, lead to an insert, so two
        // existing duplicates would get a third row.
        if (simularTypes.Count == 1)
        {
          // The update path takes the Id of the existing entry. The insert path reads back the Id
          // of the new row.
          nodeInfo.Id = simularTypes[0].Id;

          // Overwrites every column of the matched row, including CreatedDate and Description,
          // with the new values.
          string sql = @"UPDATE F2NodeInfo WITH (UPDLOCK, HOLDLOCK) SET NodeId = @NodeId, docId=@docId, NodeInfoType = @NodeInfoType, Description = @Description, CreatedDate = @CreatedDate, InfoFrom = @InfoFrom WHERE Id = @Id";
          SqlCommand cmd = db.BuildCommand(sql);

          cmd.Parameters.AddWithValue("@NodeId", nodeInfo.NodeId);
          if (nodeInfo.DocId.HasValue)
            cmd.Parameters.AddWithValue("@docId", nodeInfo.DocId.Value);
          else
            cmd.Parameters.AddWithValue("@docId", DBNull.Value);

          cmd.Parameters.AddWithValue("@NodeInfoType", nodeInfo.NodeInfoType);
          cmd.Parameters.AddWithValue("@Description", nodeInfo.SerializedDescription);
          cmd.Parameters.AddWithValue("@CreatedDate", nodeInfo.CreatedDate);
          cmd.Parameters.AddWithValue("@Id", nodeInfo.Id);
          cmd.Parameters.AddWithValue("@InfoFrom", nodeInfo.InfoFrom);

          db.ExecuteNonQuery(cmd);
        }
        else
        {
          // SCOPE_IDENTITY in the same batch returns the identity generated by this insert, which
          // becomes the returned Id.
          string sql = @"INSERT INTO F2NodeInfo (NodeId, DocId, NodeInfoType, Description, CreatedDate, InfoFrom)
                                               VALUES (@NodeId, @DocId, @NodeInfoType, @Description, @CreatedDate, @InfoFrom);
                         SELECT CAST(SCOPE_IDENTITY() AS bigint);";
          SqlCommand cmd = db.BuildCommand(sql);

          cmd.Parameters.AddWithValue("@NodeId", nodeInfo.NodeId);
          if (nodeInfo.DocId.HasValue)
            cmd.Parameters.AddWithValue("@docId", nodeInfo.DocId.Value);
          else
            cmd.Parameters.AddWithValue("@docId", DBNull.Value);

          cmd.Parameters.AddWithValue("@NodeInfoType", nodeInfo.NodeInfoType);
          cmd.Parameters.AddWithValue("@Description", nodeInfo.SerializedDescription);
          cmd.Parameters.AddWithValue("@CreatedDate", nodeInfo.CreatedDate);
          cmd.Parameters.AddWithValue("@InfoFrom", nodeInfo.InfoFrom);

          nodeInfo.Id = Convert.ToInt64(db.ExecuteScalar(cmd));
        }
      });

      // Raised only after the transaction helper returns without throwing.
      PrivaVia.Utility.DomainEvents.Raise(new NodeInfoCreatedDomainEvent(this.userInfo, nodeInfo));

      return nodeInfo.Id;
    }
  }
}
