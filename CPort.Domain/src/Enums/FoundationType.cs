/*
 * Foundation kinds; the Standard and Custom definition classes each return one.
 */
namespace CPort.Domain.Enums
{
    public enum FoundationType
    {
        None,
        Standard,
        Custom
    }
}
