/*
 * One XAML document's content with its MD5 string and id.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class XamlDetails
{
    public string MD5 { get; set; }

    public string Content { get; set; }

    public long XamlId { get; set; }
}
