/*
 * Element kinds Tab, Section, DataField and PartyPicture, numbered 0 to 3.
 */
namespace PrivaVia.Cabinet.Server.Server.Parsing
{
    public enum ElementType
    {
        Tab,
        Section,
        DataField,
        PartyPicture
    }
}
