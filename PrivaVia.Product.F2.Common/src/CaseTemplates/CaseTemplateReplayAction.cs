/*
 * Choice when replaying a case template: skip it or change the title.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public enum CaseTemplateReplayAction
    {
        SkipTemplate,

        ChangeTitle
    }
}
