/*
 * Maps rows of the TimeRegistration relation, where the worker name, case number, case title and a
 * history flag are filled by SQL subqueries. Id is an auto-incremented primary key. The same class
 * also serves as a collection view item.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.TimeTracker
{
  [Relation("TimeRegistration")]
  public class TimeRegistrationQueryItem : ICollectionViewItemIdentifier
  {
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    public int WorkerUserId { get; set; }

    public long CaseNodeId { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    /// <summary>
    /// The worker name is the docTitle of the Doc row whose id equals WorkerUserId.
    /// </summary>
    [Mapping(Field.Derived, Sql = @"SELECT docTitle WorkerName from Doc where Doc.id = TimeRegistration.WorkerUserId")]
    public string WorkerName { get; set; }

    /// <summary>
    /// Both case fields are looked up by caseNodeId, but in different tables: F2Case for the number
    /// and esdhcasebase for the title.
    /// </summary>
    [Mapping(Field.Derived, Sql = @"SELECT F2CaseNumber CaseNumber from F2Case cases where cases.nodeId = TimeRegistration.caseNodeId")]
    public string CaseNumber { get; set; }

    [Mapping(Field.Derived, Sql = @"SELECT Title CaseTitle from esdhcasebase cases where cases.nodeId = TimeRegistration.caseNodeId")]
    public string CaseTitle { get; set; }

    public Int32? ClassificationId { get; set; }

    public string Comments { get; set; }

    public DateTime LastUpdated { get; set ; }

    /// <summary>
    /// Returns 1 when at least one ArchiveLog row references this registration; otherwise the
    /// subquery returns no row.
    /// </summary>
    [Mapping(Field.Derived, Sql = @"
      SELECT TOP 1 1 
        FROM ArchiveLog 
       WHERE ArchiveLog.TimeRegistrationId = TimeRegistration.Id")]
    public bool HasHistory { get; set; }

    /// <summary>
    /// For a long, GetHashCode XORs the low and high 32 bits, so Id 5 gives 5.
    /// </summary>
    public int GetIdentifier()
    {
      return Id.GetHashCode();
    }

    /// <summary>
    /// Equals is not overridden in this class, so this is reference equality: two instances with
    /// the same Id are not equal.
    /// </summary>
    public bool AreEqual(ICollectionViewItemIdentifier obj)
    {
      return Equals(obj);
    }
  }
}
