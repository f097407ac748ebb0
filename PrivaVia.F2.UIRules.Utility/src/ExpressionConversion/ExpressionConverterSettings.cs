/*
 * Holds two options for expression conversion: old enum handling and a list of top-level lambda
 * bindings. The value is built through the constructor or Default, and the With methods return an
 * altered copy of the struct, leaving the receiver unchanged.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion
{
    public struct ExpressionConverterSettings
    {
        public bool UseOldEnumHandling { get; private set; }

        public IReadOnlyList<ExpressionType> TopLevelLambdaBindings { get; private set; }

        public ExpressionConverterSettings(bool useOldEnumHandling, IReadOnlyList<ExpressionType> topLevelLambdaBindings)
        {
            UseOldEnumHandling = useOldEnumHandling;
            TopLevelLambdaBindings = topLevelLambdaBindings;
        }

        /// <summary>
        /// Default turns old enum handling off and leaves TopLevelLambdaBindings null rather than
        /// an empty list.
        /// </summary>
        public static ExpressionConverterSettings Default => new ExpressionConverterSettings(useOldEnumHandling: false, topLevelLambdaBindings: null);

        /// <summary>
        /// The with expression copies the struct before setting the property, so calls can be
        /// chained, e.g. Default.WithUseOldEnumHandling(true).WithTopLevelLambdaBindings(list).
        /// </summary>
        public ExpressionConverterSettings WithUseOldEnumHandling(bool useOldEnumHandling) => this with { UseOldEnumHandling = useOldEnumHandling };

        public ExpressionConverterSettings WithTopLevelLambdaBindings(IReadOnlyList<ExpressionType> topLevelLambdaBindings) => this with { TopLevelLambdaBindings = topLevelLambdaBindings };
    }
}
