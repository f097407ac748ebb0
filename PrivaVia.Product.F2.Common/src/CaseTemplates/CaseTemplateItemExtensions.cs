/*
 * Converts between identity reference item kinds and data template item kinds in both directions.
 * The two switches map the same twelve pairs, so a value converted one way and back comes out
 * unchanged. Any kind outside those twelve throws NotSupportedException, so a new kind must be
 * added to both switches to keep the round trip working.
 */
using System;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public static class CaseTemplateItemExtensions
    {
        /// <summary>
        /// Turns a design item's IdentityReferenceItemType into the DataTemplateItem that
        /// CaseTemplateItemDTO.Type uses. AccessLimitation becomes AccessRestrictions and
        /// ProgressCode becomes ProgressCodes; these are the only two pairs whose names differ.
        /// </summary>
        public static DataTemplateItem ToCaseTemplateItem(this IdentityReferenceItemType itemType)
        {
            switch (itemType)
            {
                case IdentityReferenceItemType.AccessLimitation:
                    return DataTemplateItem.AccessRestrictions;
                case IdentityReferenceItemType.ActionCodes:
                    return DataTemplateItem.ActionCodes;
                case IdentityReferenceItemType.CaseParties:
                    return DataTemplateItem.CaseParties;
                case IdentityReferenceItemType.Deadline:
                    return DataTemplateItem.Deadline;
                case IdentityReferenceItemType.DisposalCodes:
                    return DataTemplateItem.DisposalCodes;
                case IdentityReferenceItemType.JournalPlans:
                    return DataTemplateItem.JournalPlans;
                case IdentityReferenceItemType.Keywords:
                    return DataTemplateItem.Keywords;
                case IdentityReferenceItemType.ProgressCode:
                    return DataTemplateItem.ProgressCodes;
                case IdentityReferenceItemType.Responsible:
                    return DataTemplateItem.Responsible;
                case IdentityReferenceItemType.SupplementaryParties:
                    return DataTemplateItem.SupplementaryParties;
                case IdentityReferenceItemType.TaskGuide:
                    return DataTemplateItem.TaskGuide;
                case IdentityReferenceItemType.Title:
                    return DataTemplateItem.Title;
                // Any other identity reference kind is rejected here rather than being given a
                // default item.
                default:
                    throw new NotSupportedException($"The type {itemType} is not supported for case templates");
            }
        }

        /// <summary>
        /// This is the inverse of ToCaseTemplateItem: each case undoes one case of that switch, so
        /// ProgressCodes turns back into ProgressCode and AccessRestrictions into AccessLimitation.
        /// </summary>
        public static IdentityReferenceItemType ToIdentityReferenceItemType(this DataTemplateItem item)
        {
            switch (item)
            {
                case DataTemplateItem.AccessRestrictions:
                    return IdentityReferenceItemType.AccessLimitation;
                case DataTemplateItem.ActionCodes:
                    return IdentityReferenceItemType.ActionCodes;
                case DataTemplateItem.CaseParties:
                    return IdentityReferenceItemType.CaseParties;
                case DataTemplateItem.Deadline:
                    return IdentityReferenceItemType.Deadline;
                case DataTemplateItem.DisposalCodes:
                    return IdentityReferenceItemType.DisposalCodes;
                case DataTemplateItem.JournalPlans:
                    return IdentityReferenceItemType.JournalPlans;
                case DataTemplateItem.Keywords:
                    return IdentityReferenceItemType.Keywords;
                case DataTemplateItem.ProgressCodes:
                    return IdentityReferenceItemType.ProgressCode;
                case DataTemplateItem.Responsible:
                    return IdentityReferenceItemType.Responsible;
                case DataTemplateItem.SupplementaryParties:
                    return IdentityReferenceItemType.SupplementaryParties;
                case DataTemplateItem.TaskGuide:
                    return IdentityReferenceItemType.TaskGuide;
                case DataTemplateItem.Title:
                    return IdentityReferenceItemType.Title;
                // A data template item without an identity reference counterpart throws here
                // instead of mapping to a default kind.
                default:
                    throw new NotSupportedException($"The type {item} is not supported in identity references");
            }
        }
    }
}
