/*
 * Choice between basic text and Markdown rendering; BasicText has value zero and is the default.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public enum TextRenderingEngine
{
    BasicText,
    MarkDown
}
