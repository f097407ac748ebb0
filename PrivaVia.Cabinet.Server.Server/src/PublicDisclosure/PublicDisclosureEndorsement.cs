/*
 * Maps an endorsement that was copied into a public disclosure dossier. It extends the dossier
 * item with the Id of the source endorsement. The History value is derived from every copy of that
 * same source endorsement.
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
	[Relation("PublicDisclosureEndorsement", BaseTypeRelationColumn = "PublicDisclosureDossierItem_Id")]
	public class PublicDisclosureEndorsement : PublicDisclosureDossierItem
	{
		public long OriginalEndorsement_Id { get; protected set; }
        /// <summary>
        /// Looks at every endorsement row with the same OriginalEndorsement_Id, this one included.
        /// The result is 2 if any of their items has FinalInclusionStatus 2, else 1 if any has 1,
        /// else 0 if any has 0, else null. With copies at 0 and 1 the result is 1.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"
IsNull
(
  (
    select top 1 2 
    from PublicDisclosureEndorsement e 
      join PublicDisclosureDossierItem i on e.PublicDisclosureDossierItem_Id = i.Id
    where PublicDisclosureEndorsement.OriginalEndorsement_Id = e.OriginalEndorsement_Id 
      and i.FinalInclusionStatus=2
  ),
  IsNull
  (
    (
      select top 1 1 
      from PublicDisclosureEndorsement e
        join PublicDisclosureDossierItem i on e.PublicDisclosureDossierItem_Id = i.Id
      where PublicDisclosureEndorsement.OriginalEndorsement_Id = e.OriginalEndorsement_Id 
        and i.FinalInclusionStatus=1
    ),
    IsNull
    (
      (
        select top 1 0 
          from PublicDisclosureEndorsement e
            join PublicDisclosureDossierItem i on e.PublicDisclosureDossierItem_Id = i.Id
          where PublicDisclosureEndorsement.OriginalEndorsement_Id = e.OriginalEndorsement_Id 
            and i.FinalInclusionStatus=0
      ),
      null
    )
  )
)")]
		public InclusionStatusEnum? History { get; protected set; }

		public PublicDisclosureEndorsement()
		{
			
		}

		/// <summary>
		/// No MD5 is stored for endorsements, so null is passed to the base constructor.
		/// </summary>
		public PublicDisclosureEndorsement(long publicDisclosureDossier_Id, long pdf_NodeId, DateTime lastUpdated, long originalEndorsement_Id, bool isIncluded, string comment, long? duplicateOf) 
            : base(publicDisclosureDossier_Id, pdf_NodeId, lastUpdated, isIncluded, comment, duplicateOf, null)
        {
            this.OriginalEndorsement_Id = originalEndorsement_Id;
        }
	}
}
