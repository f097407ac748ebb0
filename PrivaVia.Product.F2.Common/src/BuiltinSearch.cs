/*
 * Identifiers for built-in searches; the values have gaps, so keep each explicit number when
 * adding or reordering members.
 */
namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Built-in searches.
    /// </summary>
    public enum BuiltinSearch
    {
        None = 0,
        InboxForMe = 6,
        InboxForMyUnit = 7,
        DesktopForMe = 24,
        ArchiveForMe = 25,
        DesktopForMyUnit = 26,
        ArchiveForMyUnit = 27,
        OutboxForMe = 32,
        Binned = 34,
        Private = 35,
        Library = 36,
        Everywhere = 37,
    }
}
