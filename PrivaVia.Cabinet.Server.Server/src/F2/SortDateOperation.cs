/*
 * Two-value choice for a sort date: leave it alone, or move it to the top.
 */
namespace PrivaVia.Cabinet.Server.Server.F2
{
    public enum SortDateOperation
    {
      LeaveAlone      ,// 0
        MoveToTop       // 1
    }
}
