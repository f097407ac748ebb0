/*
 * Builds the editor lock key for a template. A missing id maps to -1, which gives the key
 * casetemplate--1.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates.Util
{
    public class CaseTemplateUtil
    {
        public static string GetLockEditorKey(long? caseTemplateId)
        {
            return $"casetemplate-{(caseTemplateId.HasValue ? caseTemplateId.Value : -1)}";
        }
    }
}
