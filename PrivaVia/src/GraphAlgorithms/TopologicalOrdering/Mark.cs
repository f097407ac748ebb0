/*
 * Internal node marks for topological ordering; Unmarked is 0 and so is the default.
 */
namespace PrivaVia.GraphAlgorithms.TopologicalOrdering
{
   internal enum Mark
   {
      Unmarked,
      Temporary,
      Permanent
   }
}
