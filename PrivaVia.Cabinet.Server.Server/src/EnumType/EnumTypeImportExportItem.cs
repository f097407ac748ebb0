/*
 * Holds one enum type item in import/export form, with child items nested in Items and help text
 * in Details. Convert builds it from a stored item and its optional details. GetEnumTypeItem and
 * GetDetailsItem turn it back into new records, and SetImportValues copies its fields onto an
 * existing item.
 */
using System;
using System.Collections.Generic;

using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EnumType;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
    public class EnumTypeImportExportItem
    {
        public string TypeId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ExternalId { get; set; }
        public string Abbreviation { get; set; }
        public bool Applicable { get; set; }
        public string RelatedColor { get; set; }
        public string RequirementOrganizationSyncKey { get; set; }

        public List<EnumTypeImportExportItem> Items { get; set; }

        public EnumTypeDetailsImportExportFormat Details { get; set; }

        /// <summary>
        /// Details is created here so Convert can fill in help text without a null check and
        /// GetDetailsItem can read it.
        /// </summary>
        public EnumTypeImportExportItem()
        {
            Items = new List<EnumTypeImportExportItem>();
            Details = new EnumTypeDetailsImportExportFormat();
        }

        internal static EnumTypeImportExportItem Convert(EnumTypeItem item, EnumTypeItemDetails detailsItem)
        {
            // Convert leaves Items empty and does not set RequirementOrganizationSyncKey; nesting
            // child items is left to the caller.
            EnumTypeImportExportItem itemExport = new EnumTypeImportExportItem()
            {
                TypeId = item.TypeId,
                Title = item.Title,
                RelatedColor = item.RelatedColor,
                Description = item.Description,
                Applicable = item.Applicable,
                ExternalId = item.ExternalId,
                Abbreviation = item.Abbreviation,
                Items = new List<EnumTypeImportExportItem>()
            };

            // Without details, the export keeps the empty Details from the constructor, so its
            // help text fields stay null.
            if (detailsItem != null)
            {
                itemExport.Details.HelpText = detailsItem.HelpText;
                itemExport.Details.HelpTextTitle = detailsItem.HelpTextTitle;
            }
            return itemExport;
        }

        internal EnumTypeItem GetEnumTypeItem()
        {
            // A new item from import starts active at the moment of import, with no end date and
            // not deleted.
            return new EnumTypeItem()
                {
                    Abbreviation = Abbreviation,
                    ExternalId = ExternalId,
                    Active = true,
                    ActiveFromDate = DateTime.Now,
                    ActiveToDate = null,
                    Applicable = Applicable,
                    Deleted = false,
                    Description = Description,
                    RelatedColor = RelatedColor,
                    Title = Title,
                    TypeId = TypeId
                };
        }

        internal EnumTypeItemDetails GetDetailsItem()
        {
            var returnItemDetails = new EnumTypeItemDetails();
            returnItemDetails.HelpText = this.Details.HelpText;
            returnItemDetails.HelpTextTitle = this.Details.HelpTextTitle;


            return returnItemDetails;
        }


        /// <summary>
        /// Updates content fields only; the existing item's TypeId, activation dates and deleted
        /// flag stay as they were.
        /// </summary>
        internal void SetImportValues(EnumTypeItem item)
        {
            item.Title = Title;
            item.Description = Description;
            item.ExternalId = ExternalId;
            item.Abbreviation = Abbreviation;
            item.Applicable = Applicable;
            item.RelatedColor = RelatedColor;
        }
    }
}
