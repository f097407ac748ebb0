/*
 * Case relation kinds with implicit values: Parent 0, Duplicated 1, Related 2.
 */
namespace PrivaVia.Cabinet.Server.Server.RelatedCase
{
    public enum Relations
    {
      Parent,
      Duplicated,
      Related
    }
}
