/*
 * Stored mail subject settings per authority: a format string and flags for subject matching,
 * marking as reply and assigning to a case on import.
 */
namespace PrivaVia.Product.F2.Common
{
  using PrivaVia.Database.Generic;

  [Relation("MailSubjectSettings")]
  public class MailSubjectSettings
  {
    /// <summary>
    /// Stored in column id and numbered by the database.
    /// </summary>
    [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    public int AuthorityId { get; set; }

    public string FormatString { get; set; }

    public bool UseSubjectMatching { get; set; }

    public bool MarkAsReplyOnImport { get; set; }

    public bool AssignToCaseOnImport { get; set; }

    public MailSubjectSettings()
    {
    }
  }
}
