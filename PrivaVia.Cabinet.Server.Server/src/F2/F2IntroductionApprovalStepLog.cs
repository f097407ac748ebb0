using System;
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// Class for log entry when doing approvals on forsendelser
  /// </summary>
  [Relation("Obsolete.F2IntroductionApprovalStepLog")]
  public class F2IntroductionApprovalStepLog
  {
    /// <summary>
    /// The id
    /// </summary>
    [Mapping(Database.Generic.Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    /// <summary>
    /// The doc number
    /// </summary>
    public long DocNumber { get; set; }

    /// <summary>
    /// The version
    /// </summary>
    public long Version { get; set; }

    /// <summary>
    /// The step
    /// </summary>
    public long Step { get; set; }

    /// <summary>
    /// The approval status
    /// </summary>
    public string ApprovalStatus { get; set; }

    /// <summary>
    /// The date
    /// </summary>
    public DateTime Date { get; set; }

    /// <summary>
    /// The user id
    /// </summary>
    public long UserId { get; set; }

    /// <summary>
    /// the rows staff id for the log on
    /// </summary>
    public long? LogOnUserStaffId { get; set; }

    /// <summary>
    /// The user name
    /// </summary>
    /// <value>The user name.</value>
    [Mapping(Field.Derived, Sql = "select docTitle from [user] where [user].userId = F2IntroductionApprovalStepLog.userId")]
    public string UserName { get; set; }

    /// <summary>
    /// The user name from the log on staff id
    /// </summary>
    /// <value>The user name.</value>
    [Mapping(Field.Derived, Sql = "select docTitle from [user] where [user].StaffId = LogOnUserStaffId")]
    public string LogOnUserName { get; set; }

    /// <summary>
    /// if the latest approval step was for an approval (and not for rejection, or no approval status)
    /// </summary>
    [Mapping(Field.Ignored)]
    public bool LatestLogEntryWhenConsideredAnApproval { get; set; }
  }

  /// <summary>
  /// Handler for forsendelse approval log entries
  /// </summary>
  public class F2IntroductionApprovalStepLogHandler
  {
    private GenericHandler<F2IntroductionApprovalStepLog> _introductionApprovalStepLogHandler;

    public F2IntroductionApprovalStepLogHandler()
    {
      this._introductionApprovalStepLogHandler = new GenericHandler<F2IntroductionApprovalStepLog>();
    }

    /// <summary>
    /// Read introduction approval for a forsendelse
    /// </summary>
    /// <param name="docNumber">The docnumber</param>
    /// <param name="maxVersion">The max version</param>
    /// <returns>The introduction approval log</returns>
    public List<F2IntroductionApprovalStepLog> ReadIntroductionApprovalSteps(long docNumber, long maxVersion)
    {
      // Values go in as parameters rather than being spliced into the where clause, so the SQL
      // text stays fixed whatever numbers are passed.
      var param = new Dictionary<string, object>();
      param["@docNumber"] = docNumber;
      param["@version"] = maxVersion;
      // Both bounds are applied, so entries for later versions of the same document are left out,
      // and every version up to and including maxVersion is returned. Example: with maxVersion 3,
      // rows for versions 1, 2 and 3 come back.
      var whereClause = "F2IntroductionApprovalStepLog.docNumber = @docNumber and F2IntroductionApprovalStepLog.version <= @version";
      return this._introductionApprovalStepLogHandler.Read(whereClause, param);
    }
  }
}
