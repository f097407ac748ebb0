/*
 * Emits a MyCasesWaitingReplies call from the name and error message. It inherits the base Setup,
 * so a missing error message gets the default.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesWaitingRepliesDefinition : MyCasesMetaElementBaseDefinition
  {
    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      return $"new MyCasesWaitingReplies({args.EscapeForCSharpString(Name)}, {args.EscapeForCSharpString(MessageOnError)})";
    }

    public override void Check(LayoutCheckArgs args)
    {
    }
  }
}
