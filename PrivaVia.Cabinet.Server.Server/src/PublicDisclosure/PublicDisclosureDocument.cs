/*
 * Maps one document row of a public disclosure dossier onto its own table, joined to the shared
 * PublicDisclosureDossierItem base row. It adds the source document's node id and file extension
 * to the base fields, plus a comment for duplicates. It also has a derived History value computed
 * in SQL across every disclosure that contains the same source document.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.PublicDisclosure;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
  /// <summary>
  /// Rows in this table are linked to their base item row through PublicDisclosureDossierItem_Id.
  /// </summary>
  [Relation("PublicDisclosureDocument", BaseTypeRelationColumn = "PublicDisclosureDossierItem_Id")]
  public class PublicDisclosureDocument : PublicDisclosureDossierItem
  {
    public long OriginalDocument_NodeId { get; protected set; }
    public string OriginalFileExtension { get; protected set; }
    /// <summary>
    /// Looks at every disclosure document with the same OriginalDocument_NodeId, this row included,
    /// and returns the highest FinalInclusionStatus found, checking 2 first, then 1, then 0, else
    /// null. For example, copies finalized as 0 and 1 give 1.
    /// </summary>
    [Mapping(Field.Derived, Sql=@"
IsNull
(
  (
    select top 1 2 
    from PublicDisclosureDocument d 
      join PublicDisclosureDossierItem i on d.PublicDisclosureDossierItem_Id = i.Id
    where PublicDisclosureDocument.OriginalDocument_NodeId = d.OriginalDocument_NodeId 
      and i.FinalInclusionStatus=2
  ),
  IsNull
  (
    (
      select top 1 1 
      from PublicDisclosureDocument d 
        join PublicDisclosureDossierItem i on d.PublicDisclosureDossierItem_Id = i.Id
      where PublicDisclosureDocument.OriginalDocument_NodeId = d.OriginalDocument_NodeId 
        and i.FinalInclusionStatus=1
    ),
    IsNull
    (
      (
        select top 1 0 
          from PublicDisclosureDocument d 
            join PublicDisclosureDossierItem i on d.PublicDisclosureDossierItem_Id = i.Id
          where PublicDisclosureDocument.OriginalDocument_NodeId = d.OriginalDocument_NodeId 
            and i.FinalInclusionStatus=0
      ),
      null
    )
  )
)")]
    public InclusionStatusEnum? History { get; protected set; }
    [Mapping(Field.Simple)]
    public string DuplicateComment { get; set; }

    public PublicDisclosureDocument() {}
    /// <summary>
    /// Common item fields go to the base constructor. Only the source node id and extension are set
    /// here, and DuplicateComment is left null.
    /// </summary>
    public PublicDisclosureDocument(long publicDisclosureDossier_Id,
                           long pdf_NodeId,
                           System.DateTime lastUpdated,
                           long originalDocument_NodeId,
                           string originalFileExtension,
                           bool isIncluded,
                           string comment,
                           long? duplicateOf,
                           string originalMd5) : base(publicDisclosureDossier_Id, pdf_NodeId, lastUpdated, isIncluded, comment, duplicateOf, originalMd5)
    {
      this.OriginalDocument_NodeId = originalDocument_NodeId;
      this.OriginalFileExtension = originalFileExtension;
    }

  }
}
