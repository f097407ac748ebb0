/*
 * Layout action contract: a name, a record type, and a self-check against layout check arguments.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;


public interface ILayoutAction
{
    public string LayoutActionName { get; }

    public string LayoutActionRecordType { get; }

    void LayoutCheck(CheckLayoutArgs args);
}
