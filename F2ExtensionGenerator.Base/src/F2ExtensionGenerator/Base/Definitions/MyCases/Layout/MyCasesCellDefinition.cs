/*
 * Generates the code for one cell, and passes Setup and Check on to its content when there is any.
 */
namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  /// <summary>
  /// One cell of a row.
  /// </summary>
  public class MyCasesCellDefinition : MyCasesContentContainerBaseDefinition
  {
    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      // A cell without content is generated with Content = null; nested content is indented one
      // level deeper.
      return $"new MyCasesCell({args.EscapeForCSharpString(CssClass)}) {{ Content = {(Content != null ? Content.BuildLayoutConstructor(indent + 1, args) : "null")} }}";
    }

    public override void Check(LayoutCheckArgs args)
    {
      Content?.Check(args);
    }

    public override void Setup(LayoutSetupArgs args)
    {
      Content?.Setup(args);
    }
  }
}
