/*
 * Describes one query output column: its field name, the service parameter it maps to, a type
 * parsed from the Type attribute, and whether it is the row id. Setup makes the service parameter
 * default to the field name. Check rejects a missing name, and it rejects an id output whose type
 * is not int or string. The constructor call emits all four values.
 */
using System;
using System.Xml.Serialization;

using PrivaVia.ErrorHandling;
using PrivaVia.F2.SelfService.Common.DataTypes;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public class MyCasesOutputDefinition : IMyCasesLayoutConstructor, IMyCasesRequiresSetup, IMyCasesRequiresCheck
  {
    [XmlText]
    public string FieldName { get; set; }

    [XmlAttribute("ServiceParameter")]
    public string ServiceParameter { get; set; }

    [XmlAttribute("Type")]
    public string TypeString { get; set; }

    [XmlIgnore]
    public MyCasesOutputTypes Type
    {
      get
      {
        // The type is parsed once, without regard to case, and then cached. A TypeString that is
        // null or names no enum value makes Enum.Parse throw on first access.
        if (!_type.HasValue)
          _type = (MyCasesOutputTypes)Enum.Parse(typeof(MyCasesOutputTypes), TypeString, true);

        return _type.Value;
      }
    }
    private MyCasesOutputTypes? _type = null;

    [XmlAttribute("IsId")]
    public bool IsId { get; set; }

    public string BuildLayoutConstructor(int indent, BuildLayoutArgs args)
    {
      return $"{args.BuildIndent(indent)}new MyCasesOutput({args.EscapeForCSharpString(FieldName)}, {args.EscapeForCSharpString(ServiceParameter)}, {args.EscapeForCSharpString(Type.ToString())}, {args.ToBoolean(IsId)})";
    }

    public void Check(LayoutCheckArgs args)
    {
      if (String.IsNullOrEmpty(FieldName))
        args.Errors.Add(new ValidationException($"One of the outputs has neither a Name or a reference to a query column."));
      if (IsId && Type != MyCasesOutputTypes.Int && Type != MyCasesOutputTypes.String)
        args.Errors.Add(new ValidationException($"Output with value {FieldName} has a type which is not valid for an Id. Valid types are 'string' and 'int'."));
    }

    public void Setup(LayoutSetupArgs args)
    {
      if (String.IsNullOrEmpty(ServiceParameter))
        ServiceParameter = FieldName;
    }
  }
}
