/*
 * Three ways to match an enum column value: abbreviation, title or external id.
 */
namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public enum SearchTemplateEnumColumnMatchTypeEnum
    {
        Abbreviation,
        Title,
        ExternalId
    }
}
