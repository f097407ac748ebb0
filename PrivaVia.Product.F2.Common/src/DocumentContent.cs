/*
 * Maps a row of the DocumentContent table, holding a file's bytes with an Md5 string and file
 * extension, and can be built as a copy of another row.
 */
namespace PrivaVia.Product.F2.Common
{
  using PrivaVia.Database.Generic;
  using System.Data;

  [Relation("DocumentContent")]
  public class DocumentContent : GenericBase
  {
    /// <summary>
    /// Auto-increment key, so the database assigns it when a row is inserted.
    /// </summary>
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }

    public string Md5 { get; set; }

    public string FileExtension { get; set; }

    public byte[] Content { get; set; }

    public DocumentContent()
    {
    }

    /// <summary>
    /// Copies every property from copyFrom, the Content array included.
    /// </summary>
    public DocumentContent(DocumentContent copyFrom)
    {
      GenericBase.CopyAllUsingIL<DocumentContent>(this, copyFrom);
    }
  }
}
