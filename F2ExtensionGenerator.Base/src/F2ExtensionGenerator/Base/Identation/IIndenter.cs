/*
 * Contract for turning an indent level into indentation text.
 */
namespace F2ExtensionGenerator.Base.Identation
{
  public interface IIndenter
  {
    string Indent(int level);
  }
}
