/*
 * One row of the DocumentError table, holding an error message for a document id. It can be built
 * empty or copied from another row.
 */
namespace PrivaVia.Product.F2.Common
{
  using PrivaVia.Database.Generic;
  using PrivaVia.Utility;

  /// <summary>
  /// This class corresponds to database table DocumentError.
  /// </summary>
  [Relation("DocumentError")]
  public class DocumentError : GenericBase
  {
    private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    /// Auto-incremented primary key mapped to the lowercase column "id".
    /// </summary>
    [NonUIProperty]
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true, ColumnName = "id")]
    public int Id { get; set; }

    public long DocumentId { get; set; }

    public string Message { get; set; }

    #region === Constructors ===

    public DocumentError()
    {
    }

    /// <summary>
    /// Copy constructor. The field copying is left to CopyAll from the GenericBase base class.
    /// </summary>
    public DocumentError(DocumentError newDocumentError)
    {
      this.CopyAll(newDocumentError);
    }

    #endregion Constructors

  }
}
