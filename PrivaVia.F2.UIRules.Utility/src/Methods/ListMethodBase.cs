/*
 * Base for list methods that take a single lambda parameter and apply to List receivers; it types
 * the lambda's one parameter as the list's item type.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  public abstract class ListMethodBase : LambdaParameterMethodBaseDefinition
  {
    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes
    {
      get { return new ExpressionType[] { new ExpressionType(ExpressionType.TypeId.Lambda) }; }
    }

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds
    {
      get { return new ExpressionType.TypeId[] { ExpressionType.TypeId.List }; }
    }

    /// <summary>
    /// The index i and the remaining arguments are ignored, so every lambda slot gets the same
    /// single-parameter typing. A receiver that is not ITypeIterable falls back to Unknown.
    /// </summary>
    public override List<ExpressionType> GetLambdaParameterTypes(int i, ExpressionType thisType, IReadOnlyList<Expr> parameters, ExpressionConverter converter, IIdentifierResolver identifierInfo)
    {
      ITypeIterable thisList = thisType as ITypeIterable;
      if(thisList != null)
      {
        return new List<ExpressionType>() {thisList.ItemType};
      }
      // The item type could not be determined and must be discovered by executing the lambda expression
      return new List<ExpressionType>() { ExpressionType.UnknownType };
    }
  }
}
