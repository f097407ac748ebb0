using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// What a layout check needs: the expression checks of the guide, its fields and actions, the
    /// context being checked and the list the errors go to.
    /// </summary>
    public class CheckLayoutArgs
    {
        public Action<CheckVarArgs> CheckVar { get; set; }
        public CheckExpressionDelegate CheckExpression { get; set; }
        public InfoFieldsDefinition InfoFields { get; set; }
        public IReferenceTypeRepository ReferenceTypes { get; set; }
        public IEnumerable<ILayoutAction> Actions { get; set; }
        public bool IsReadOnlyContext { get; set; }
        public bool IsInTask { get; set; }
        public string ContextDescription { get; set; }
        public List<string> Errors { get; set; }
        public string GuideKey { get; set; }
        public bool Localize { get; set; }
        public bool ThrowOnMissingLocalization { get; set; }

        /// <summary>
        /// The record types of the lists being checked, innermost first.
        /// </summary>
        public List<string> RecordScopes { get; set; } = new List<string>();

        /// <summary>
        /// A missing localization is an error only when ThrowOnMissingLocalization is set;
        /// otherwise it is logged.
        /// </summary>
        public void CheckLocalization(string text, string whereIsThis)
        {
            TaskGuideUtility.CheckForLocalization(text, GuideKey, Localize, !ThrowOnMissingLocalization, out string errorMessage, whereIsThis);
            if (errorMessage != null && ThrowOnMissingLocalization)
                Errors.Add(errorMessage);
        }
    }
}
