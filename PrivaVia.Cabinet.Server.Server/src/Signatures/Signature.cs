/*
 * Maps one user's signature to a row of the Signatures table, with an auto-increment key and an
 * image flag that SQL computes when the row is read.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Signatures;

namespace PrivaVia.Cabinet.Server.Server.Signatures;

[Relation("Signatures")]
public class Signature
{
    [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    public long UserId { get; set; }
    public string Title { get; set; }
    public string? Html { get; set; }
    public SignatureTypes SignatureType { get; set; }

    /// <summary>
    /// Returns 1 when at least one SignatureImages row points to this signature; isnull turns the
    /// empty subquery result into 0, so the flag is false.
    /// </summary>
    [Mapping(Field.Derived, Sql = "isnull((select top 1 1 from SignatureImages where Signature_Id=Signatures.Id),0)")]
    public bool HasImages { get; set; }
}
