/*
 * Carries the single name used to search for CPR matches by name.
 */
namespace PrivaVia.Product.F2.Common.CPR;

public class FindCPRFromNameArgs
{
    public string Name { get; set; }
}
