/*
 * Models the geo panel element, which is named "__GEOPANEL__" wherever a property name is
 * expected. During the layout walk it records its page and itself in LayoutInformation and
 * registers each enclosing visibility expression under that name. Code generation emits a GeoPanel
 * initializer whose visibility comes from its one optional SetVisibleAction. The panel has no
 * children, so the search methods only ever return the panel itself.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base;
using F2ExtensionGenerator.Base.Specification.Actions;


namespace F2ExtensionGenerator.Base.Specification.Layouts {
    public class GeoPanel : InnerContent, IActionItem {


        public SetVisibleAction SetVisibleAction
        {
            get;
            set;
        }

        public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
        {
            // Each call adds another PageInfo under the fixed key with a null parent, so a panel
            // reached twice is listed twice.
            Layout.PropertyToPageMappingKey key = new Layout.PropertyToPageMappingKey("__GEOPANEL__", null);

            if (mapping.ContainsKey(key))
                mapping[key].Add(new PageInfo(pageNo));
            else
                mapping.Add(key, new List<PageInfo>() { new PageInfo(pageNo) });
        }

        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            var visibilityExpr = SetVisibleAction?.Expression;
            var visibilityExprExpr = SetVisibleAction?.Expr;

            // Doubled braces become literal braces in the generated text, and the CssClass
            // assignment is emitted only when CssClass is non-null.
            return
$@"new GeoPanel
{BuildIndent(indent)}{{
{BuildIndent(indent)}  ProcessInformation = context.ProcessInformation,
{BuildIndent(indent)}  Positions = context.Positions,
{BuildIndent(indent)}  StartPosition = context.StartPosition,{(this.CssClass == null ? "" : $@"
{BuildIndent(indent)}  CssClass = {EscapeForCSharpString(this.CssClass)},")}
{BuildIndent(indent)}  IsVisible = {BuildIsVisible(visibilityExpr, visibilityExprExpr, ext)}
{BuildIndent(indent)}}}";
        }

        public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
            // A geo panel walked later overwrites the page number and panel stored by an earlier
            // one.
            info.GeoPageNo = context.PageNo;

            info.GeoPanel = this;

            foreach (string expr in context.ContainingVisibilityExpressions)
                info.RegisterVisibilityForProperty(expr, "__GEOPANEL__", context.PageNo, ((IdentifierDefinition) this.ParentProperty)?.Name);
        }

        public override object GetFirstElement<TType>()
        {
            // Matches the exact runtime type only, so a request for a base type of GeoPanel
            // returns null.
            if (typeof(TType) == this.GetType())
                return this;
            else
                return null;
        }

        public override IEnumerable<TType> GetNextElement<TType>()
        {
            if (typeof(TType) == this.GetType())
                yield return this as TType;
        }
        public override IEnumerable<TType> GetNextElementWithInheritance<TType>()
        {
            if (this is TType)
                yield return this as TType;
        }

        #region Implementation of IActionItem

        string IActionItem.Name => "__GEOPANEL__";

        IEnumerable<Actions.Action> IActionItem.Actions
        {
            get
            {
                if (SetVisibleAction != null)
                    yield return SetVisibleAction;
            }
        }

        void IActionItem.AddAction(Actions.Action a)
        {
            // Holds at most one action. Each call replaces the previous one, and an action that is
            // not a SetVisibleAction leaves the slot null.
            SetVisibleAction = a as SetVisibleAction;
        }

        #endregion
    }
}
