/*
 * Task guide themes with explicit values, so stored numbers stay the same even if members are
 * reordered.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public enum TaskGuideThemeEnum
{
    Process = 0,
    Registry = 1
}
