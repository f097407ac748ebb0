/*
 * Direction of keyword matching: keyword to guide, guide to keyword, or both ways.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum KeywordMatchEnum
    {
        FromKeywordToGuide,
        FromGuideToKeyword,
        BothWays
    }
}
