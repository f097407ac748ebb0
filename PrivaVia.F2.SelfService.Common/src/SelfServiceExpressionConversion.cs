/*
 * Exposes the expression converter settings used here, the converter's defaults on each read.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;

namespace PrivaVia.F2.SelfService.Common
{
    public static class SelfServiceExpressionConversion
    {
        public static ExpressionConverterSettings SelfServiceExpressionConverterSettings => ExpressionConverterSettings.Default;
    }
}
