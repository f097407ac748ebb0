/*
 * Reaction choices; ExternalValidator defaults to Warning, which is also the zero value.
 */
namespace PrivaVia.F2.SelfService.Common.DataTypes
{
    public enum ReactionType
    {
        Warning,
        Block
    }
}
