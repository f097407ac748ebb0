/*
 * Script string method that returns its receiver with leading white space removed, typed as String
 * and accepted on String or Text receivers.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
    internal class TrimStartMethod : StringMethodBase
    {
        #region Public Methods

        /// <summary>
        /// The parameters are ignored. TrimStart() with no arguments strips every leading character
        /// for which char.IsWhiteSpace is true, and calling it on a null dt throws
        /// NullReferenceException.
        /// </summary>
        public override object InvokeMethod(string dt, IReadOnlyList<object> parameters)
        {
            return dt.TrimStart();
        }

        /// <summary>
        /// The result is always String, even when the receiver is Text.
        /// </summary>
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;
        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => Array.Empty<ExpressionType>();

        #endregion

        #region Public Properties

        public override string Name => "TrimStart";
        public override string Description => "Removes all the leading white-space characters from the string.";

        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new[]
        {
            ExpressionType.TypeId.String,
            ExpressionType.TypeId.Text
        };

        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(0, 1);

        #endregion
    }
}
