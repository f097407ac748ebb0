/*
 * Describes a new-reply element. It emits a MyCasesNewReply constructor call from its text,
 * process name, id and CSS class. When it is checked inside a query, it requires that query to
 * expose an Id output and a CaseNumber output.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using PrivaVia.ErrorHandling;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesNewReplyDefinition : MyCasesContentBaseDefinition
  {
    [XmlText]
    public string Text { get; set; }

    [XmlAttribute("ProcessName")]
    public string ProcessName { get; set; }

    /// <summary>
    /// A fresh GUID is made for each instance, so every generator run embeds a different Id in the
    /// emitted code.
    /// </summary>
    public string Id = Guid.NewGuid().ToString();

    public override string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      return $"new MyCasesNewReply({args.EscapeForCSharpString(Text)}, {args.EscapeForCSharpString(ProcessName)}, {args.EscapeForCSharpString(Id)}, {args.EscapeForCSharpString(CssClass)})";
    }

    public override void Check(LayoutCheckArgs args)
    {
      // Outside a QueryElement, CurrentQuery is null and no output requirements apply.
      if (args.CurrentQuery != null)
      {
        if (!args.CurrentQuery.Outputs.Any(o => o.IsId || o.FieldName == "Id"))
          args.Errors.Add(new ValidationException($"'NewReply' element requires an 'Output' element with IsId=\"True\" or Name 'Id', in it's Query ('{args.CurrentQuery.Name}')."));
        if (!args.CurrentQuery.Outputs.Any(o => o.FieldName == "CaseNumber"))
          args.Errors.Add(new ValidationException($"'NewReply' element requires an 'Output' element with the name 'CaseNumber', in it's Query ('{args.CurrentQuery.Name}')."));
      }
    }

    public override void Setup(LayoutSetupArgs args)
    {
    }
  }
}
