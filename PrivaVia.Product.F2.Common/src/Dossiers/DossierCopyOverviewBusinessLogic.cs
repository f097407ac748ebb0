/*
 * Describes dossier copies held in cases. The overview DTO holds lists of copied dossiers and
 * cases, and the couple DTO pairs one dossier with one case for a collection view. Dossier and
 * case entries compare by every field but hash only by node id, so equal entries share a hash
 * while entries that differ only in title still collide. The couple compares its two parts by
 * value and builds its identifier from the case and dossier node ids.
 */
using System;
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class DossierCopyOverviewDTO
    {
        public List<CopyDossier> Dossiers { get; set; }

        public List<CopyCase> Cases { get; set; }
        
        public DossierCopyOverviewDTO() {}

        public DossierCopyOverviewDTO(List<CopyDossier> dossiers, List<CopyCase> cases)
        {
            Dossiers = dossiers;
            Cases = cases;
        }

        public class CopyDossier
        {
            public long DossierNodeId { get; set; }

            public string DossierNumber { get; set; }

            public string DossierTitle { get; set; }

            public DateTime DossierCreatedDate { get; set; }

            public string DossierCreatedBy { get; set; }

            /// <summary>
            /// Equal only when all five fields match; a null object or one that is not a
            /// CopyDossier gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is CopyDossier exp)
                {
                    return DossierTitle == exp.DossierTitle &&
                    DossierNumber == exp.DossierNumber &&
                    DossierNodeId == exp.DossierNodeId &&
                    DossierCreatedDate == exp.DossierCreatedDate &&
                    DossierCreatedBy == exp.DossierCreatedBy;
                }
                return false;
            }

            public override int GetHashCode()
            {
                return DossierNodeId.GetHashCode();
            }
        }

        public class CopyCase
        {
            public long CaseNodeId { get; set; }

            public string CaseNumber { get; set; }

            public string CaseTitle { get; set; }

            public override bool Equals(object obj)
            {
                if (obj is CopyCase exp)
                {
                    return CaseTitle == exp.CaseTitle &&
                    CaseNumber == exp.CaseNumber &&
                    CaseNodeId == exp.CaseNodeId;
                }
                return false;
            }

            public override int GetHashCode()
            {
                return CaseNodeId.GetHashCode();
            }
        }
    }

    public class DossierCopyCoupleDTO : ICollectionViewItemIdentifier
    {
        public DossierCopyOverviewDTO.CopyDossier CopyDossier { get; set; }

        public DossierCopyOverviewDTO.CopyCase CopyCase { get; set; }
        
        public long CurrentDossierNodeId { get; set; }

        /// <summary>
        /// Throws if this couple's CopyDossier or CopyCase is null, because Equals is called on
        /// them directly; CurrentDossierNodeId is not compared.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            if (obj is DossierCopyCoupleDTO dcc)
            {
                return CopyDossier.Equals(dcc.CopyDossier) && CopyCase.Equals(dcc.CopyCase);
            }
            return false;
        }

        /// <summary>
        /// Depends only on the two node ids, so couples that differ only in titles or dates share
        /// an identifier.
        /// </summary>
        public int GetIdentifier()
        {
            return HashCodeHelper.CalculateHash(CopyCase.CaseNodeId, CopyDossier.DossierNodeId);
        }
    }
}
