/*
 * Extends the rule library's variable with a display title, a CLR type name, a UI hint and a list
 * of actions, and writes it as a read-only computed property in generated C#. The getter's body is
 * generated from the expression of the SetValueAction assigned to Action. So Action must be set
 * before CreateBasicProperty runs.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Properties;
using Type = System.Type;
using Action = F2ExtensionGenerator.Base.Specification.Actions.Action;

namespace F2ExtensionGenerator.Base.Specification.Variables
{
  public class Variable : PrivaVia.F2.UIRules.Utility.Variable, IActionItem
  {
    private SetValueAction _action;

    public string Title { get; set; }

    public string ClrTypeName { get; set; }

    private string UIHint { get; set; }

    public Variable(string name, string title, ExpressionType type, string clrTypeName, string uIHint, bool isAnonymous = false)
      : base(name, type, isAnonymous)
    {
      // A null or empty title falls back to the name, and a null hint becomes the invisible UIHint
      // attribute.
      this.Title = !string.IsNullOrEmpty(title) ? title : name;
      this.ClrTypeName = clrTypeName;
      this.Actions = new ActionList();
      this.UIHint = uIHint != null ? uIHint : "[UIHint(\"Invisible\")]";
    }

    public SetValueAction Action
    {
      get => _action;
      set
      {
        // Every assignment also appends to Actions, so assigning twice leaves both actions in the
        // list.
        _action = value;
        this.Actions.Add(value);
      }
    }

    public ActionList Actions { get; set; }

    void IActionItem.AddAction(Action a)
    {
      this.Actions.Add(a);
    }

    string IActionItem.Name => base.Name;

    IEnumerable<Action> IActionItem.Actions => this.Actions;

    public string CreateBasicProperty(IExtensionIdentifierInfo identifierInfo, F2ExtensionGenerator.Base.Specification.Types.RecordType recordType = null)
    {
      CSharpModelExpressionGenerator expressionGenerator = new CSharpModelExpressionGenerator(identifierInfo, recordType, null);
      string code = expressionGenerator.GenerateCode(Action.Expression);
      string defaultStringFromType = Properties.Property.GetDefaultStringFromType(base.Type);
      string indent = recordType != null ? "      " : "    ";
      string propertyCode;
      // Inside a record, the getter returns the type's default text instead of running the
      // expression while Parent is null. Record lines also get six spaces of indent rather than
      // four.
      if (recordType != null)
        propertyCode = "public " + ClrTypeName + " " + base.Name + " { get { return Parent != null ? " + code + " : " + defaultStringFromType + "; } }";
      else
        propertyCode = "public " + ClrTypeName + " " + base.Name + " { get { return " + code + "; } }";
      // The title is escaped for use in a C# string literal. The hint is inserted as written,
      // because it is already attribute text.
      return "\r\n" + indent + "[DisplayName(\"" + EscapeForCSharpString(Title) + "\")]\r\n"
        + indent + UIHint + "\r\n"
        + indent + "[IsVariable]\r\n"
        + indent + "[XmlIgnore]\r\n"
        + indent + "[JsonIgnore]\r\n"
        + indent + propertyCode + "\r\n";
    }

    protected string EscapeForCSharpString(string s) => PrivaVia.StringUtility.Utility.EscapeForCSharpString(s);

    public string CreateDisplayProperty(string extensionName) => new CSharpDisplayProperty(this.Name, this.Type).CreateDisplayProperty(extensionName);
  }
}
