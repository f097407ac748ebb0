/*
 * Describes a template design for a collection view, with audit fields and its design items. The
 * constructor fills both lists so callers can add items without null checks. GetIdentifier exposes
 * Id, and AreEqual treats two items as equal only when both Id and LastUpdated match.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateDesignDTO : ICollectionViewItemIdentifier
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public List<IdentityReferences.IdentityReferenceDTO> AttachedUnits { get; set; }

        public DateTime Created { get; set; }

        public string CreatedBy { get; set; }

        public DateTime LastUpdated { get; set; }

        public string LastUpdatedBy { get; set; }

        public List<CaseTemplateDesignItemDTO> CaseTemplateItems { get; set; }

        public CaseTemplateDesignDTO()
        {
            this.CaseTemplateItems = new List<CaseTemplateDesignItemDTO>();
            this.AttachedUnits = new List<IdentityReferences.IdentityReferenceDTO>();
        }

        public int GetIdentifier()
        {
            return Id;
        }

        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            // Null or any other ICollectionViewItemIdentifier type yields false, and an item with
            // the same Id but a newer LastUpdated counts as different.
            if (obj as CaseTemplateDesignDTO is CaseTemplateDesignDTO related)
            {
                return related.Id == this.Id && related.LastUpdated == this.LastUpdated;
            }

            return false;
        }
    }
}
