namespace PrivaVia.Product.F2.Common
{
  using System;

  using PrivaVia.Database.Generic;

  /// <summary>
  /// The keyword index. This is a performance enhancing index structure that contains a list of keywords that are 
  /// instantly updated when a keyword changes. This class maps to a database table, and is mostly used by application 
  /// administrators.
  /// </summary>
  [Relation("KeywordIndex")]
  public class KeywordIndex
  {
    [Mapping(Field.PrimaryKey)]
    public long Id { get; set; }

    /// <summary>
    /// Both ids are nullable, so an entry may refer to a keyword, to an action code, or to neither.
    /// </summary>
    public int? KeywordId { get; set; }

    public int? ActionCodeId { get; set; }

    public string Title { get; set; }

    public bool Active { get; set; }

    public DateTime? ActiveFromDate { get; set; }

    public DateTime? ActiveToDate { get; set; }
  }
}
