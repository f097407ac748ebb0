using F2ExtensionGenerator.Base.Specification;

namespace F2ExtensionGenerator
{
  /// <summary>
  /// What the MyCases layout definitions need to write their generated layout code.
  /// </summary>
  public class BuildLayoutArgs
  {
    public MyCasesExtension Extension { get; private set; }

    public BuildLayoutArgs(MyCasesExtension extension)
    {
      Extension = extension;
    }

    public string BuildIndent(int indent) => Base.Specification.Layouts.Base.BuildIndent(indent);

    public string EscapeForCSharpString(string s) => Base.Specification.Layouts.Base.EscapeForCSharpString(s);

    public string ToBoolean(bool value) => value ? "true" : "false";
  }
}
