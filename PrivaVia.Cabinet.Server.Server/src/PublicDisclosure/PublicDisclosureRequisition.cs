/*
 * Maps a requisition that was copied into a public disclosure dossier. It extends the dossier item
 * with the Id of the source requisition and derives History from all copies of that source.
 */
using System;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.PublicDisclosure;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
	/// <summary>
	/// Stored in its own table, joined to the base item row through PublicDisclosureDossierItem_Id.
	/// </summary>
	[Relation("PublicDisclosureRequisition", BaseTypeRelationColumn = "PublicDisclosureDossierItem_Id")]
	public class PublicDisclosureRequisition : PublicDisclosureDossierItem
	{
		public long OriginalRequisition_Id { get; protected set; }

        /// <summary>
        /// Looks at every requisition row with the same OriginalRequisition_Id, this one included.
        /// It returns 2 if any of their items has FinalInclusionStatus 2, else 1 if any has 1, else
        /// 0 if any has 0, else null. With copies at 2 and 0 the result is 2.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"
IsNull
(
  (
    select top 1 2 
    from PublicDisclosureRequisition r 
      join PublicDisclosureDossierItem i on r.PublicDisclosureDossierItem_Id = i.Id
    where PublicDisclosureRequisition.OriginalRequisition_Id = r.OriginalRequisition_Id 
      and i.FinalInclusionStatus=2
  ),
  IsNull
  (
    (
      select top 1 1 
      from PublicDisclosureRequisition r 
        join PublicDisclosureDossierItem i on r.PublicDisclosureDossierItem_Id = i.Id
      where PublicDisclosureRequisition.OriginalRequisition_Id = r.OriginalRequisition_Id 
        and i.FinalInclusionStatus=1
    ),
    IsNull
    (
      (
        select top 1 0 
          from PublicDisclosureRequisition r 
            join PublicDisclosureDossierItem i on r.PublicDisclosureDossierItem_Id = i.Id
          where PublicDisclosureRequisition.OriginalRequisition_Id = r.OriginalRequisition_Id 
            and i.FinalInclusionStatus=0
      ),
      null
    )
  )
)")]
        public InclusionStatusEnum? History { get; protected set; }

        public PublicDisclosureRequisition()
        {
	        
        }

        /// <summary>
        /// The base constructor receives null for the MD5, so requisitions store none.
        /// </summary>
        public PublicDisclosureRequisition(long publicDisclosureDossier_Id, long pdf_NodeId, DateTime lastUpdated, long originalRequisition_Id, bool isIncluded, string comment, long? duplicateOf)
            : base(publicDisclosureDossier_Id, pdf_NodeId, lastUpdated, isIncluded, comment, duplicateOf, null)
        {
            this.OriginalRequisition_Id = originalRequisition_Id;
            this.DuplicateOf = duplicateOf;
        }
    }
}
