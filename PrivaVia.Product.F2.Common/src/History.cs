namespace PrivaVia.Product.F2.Common
{
  using System;

  using PrivaVia.Database.Generic;

  /// <summary>
  /// The history class. This class represents a specific history event for a document.
  /// </summary>
  [Relation("History")]
  public class History
  {
    /// <summary>
    /// Gets or sets Id.
    /// </summary>
    [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets NodeId.
    /// </summary>
    public long NodeId { get; set; }

    /// <summary>
    /// Gets or sets StaffId.
    /// </summary>
    public long StaffId { get; set; }

    /// <summary>
    /// Gets or sets EventTime.
    /// </summary>
    public DateTime? EventTime { get; set; }

    /// <summary>
    /// Gets or sets EventType.
    /// </summary>
    public HistoryEvent? EventType { get; set; }
  }
}
