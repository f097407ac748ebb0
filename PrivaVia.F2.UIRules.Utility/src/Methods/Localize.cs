/*
 * Supplies the Localize rule method, which passes a string receiver to the default file
 * localizer's Localize delegate, with the call's parameters as format arguments, and returns the
 * localized string.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Linq;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  class Localize : MethodBaseDefinition
  {
    private static LocalizeFormatDelegate localizeFormatDelegate;
    protected static LocalizeFormatDelegate _
    {
      get
      {
        // The delegate is taken from FileLocalizer.Default on first use and kept in a static field
        // that all instances share.
        if(localizeFormatDelegate == null)
          localizeFormatDelegate = FileLocalizer.Default.Localize;
        return localizeFormatDelegate;
      }
    }

    public override string Name { get { return "Localize"; } }

    public override string Description { get { return @"Localize the string using the default language context."; } }

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds
    {
      get
      {
        return new ExpressionType.TypeId[] { ExpressionType.TypeId.String };
      }
    }

    public override object Invoke(object self, IReadOnlyList<object> parameters)
    {
      // self is cast directly, so a receiver that is not a string throws InvalidCastException; the
      // parameters are copied into an array for the delegate.
      return _((string)self, parameters.ToArray());
    }

    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;

    /// <summary>
    /// Accepts the parameters as given, without type checking them.
    /// </summary>
    /// <param name="parameters"></param>
    /// <param name="identifierInfo">Interface containing identifier types, used to create e.g. propertyTypes</param>
    /// <returns></returns>
    public override List<Expr> TypeCheckParameters(List<Expr> parameters, IIdentifierResolver identifierInfo)
    {
      // The base version rejects every parameter, whereas this one allows any number of format
      // arguments of any type.
      return parameters;
    }
  }
}
