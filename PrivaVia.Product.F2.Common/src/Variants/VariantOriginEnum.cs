/*
 * Variant origin kinds; the only member is explicitly 1, so default(VariantOriginEnum), zero,
 * names no member.
 */
namespace PrivaVia.Product.F2.Common.Variants;


public enum VariantOriginEnum
{
    TaskGuideOrigin = 1
}
