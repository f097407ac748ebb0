/*
 * Carries the state of one page's layout walk: the zero-based page number, the identifier info,
 * and a stack of the visibility expressions of the rows and cells around the current element.
 */
using System.Collections.Generic;
using CuttingEdge.Conditions;

namespace F2ExtensionGenerator.Base.Specification
{
    public class LayoutInformationContext
    {
        public int PageNo { get; set; }
        public Stack<string> ContainingVisibilityExpressions { get; set; }
        public IExtensionIdentifierInfo IdentifierInfo { get; set; }

        public LayoutInformationContext(int pageNo, IExtensionIdentifierInfo identifierInfo)
        {
            Condition.Requires(identifierInfo, "identifierInfo").IsNotNull();

            this.PageNo = pageNo;
            this.IdentifierInfo = identifierInfo;
            ContainingVisibilityExpressions = new Stack<string>();
        }
    }
}
