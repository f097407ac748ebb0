/*
 * Generates the C# constructor code for a runtime Image and feeds the image's visibility into the
 * layout information. The constructor builds attribute actions bound to a generated name and to
 * the record type of the parent list. BuildLayoutConstructor turns those actions into the HasLink
 * and IsVisible settings. CalculateLayoutInformation records the enclosing container expressions
 * under the same name. The IActionItem members expose the actions and let the visibility action be
 * replaced later; the traversal methods can only match the image itself, since it holds no nested
 * content.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.SelfService.Common.DataTypes;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Properties;


namespace F2ExtensionGenerator.Base.Specification.Layouts {
    /// <summary>
    /// An image whose source, link and visibility are driven by attribute actions bound to a
    /// generated name.
    /// </summary>
    public class Image : InnerContent, IActionItem {

        /// <summary>
        /// Targets the "src" attribute of an "img" element; it is created in the constructor even
        /// without a URL.
        /// </summary>
        public SetAttributeAction ImageUrlAction
        {
            get;
            set;
        }
        /// <summary>
        /// Targets the "href" attribute of an "a" element; whether it is null alone decides the
        /// generated HasLink value.
        /// </summary>
        public SetAttributeAction RefUrlAction
        {
            get;
            set;
        }
        /// <summary>
        /// Both its Expression and Expr feed BuildIsVisible; without it, the generated IsVisible is
        /// null.
        /// </summary>
        public SetVisibleAction VisibleAction
        {
            get;
            set;
        }
        public string Tooltip
        {
            get;
            set;
        }
        /// <summary>
        /// The actions capture the name when they are built, so assigning a new Name afterwards
        /// leaves them bound to the old one.
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        public string AlternativeText {
            get;
            set;
        }

        /// <summary>
        /// A null parentProperty means the image sits outside a list, and the actions then get a
        /// null record type name.
        /// </summary>
        public Image(IExtensionIdentifierInfo identifierInfo, string imageUrl, string refUrl, string visible, string tooltip, string cssClass, ListProperty parentProperty, string alternativeText)
        {
            // A fresh GUID name per instance keys the actions and visibility map, so two images
            // never share entries.
            this.Name = Guid.NewGuid().ToString();

            // The source action is always created, even when imageUrl is null; the link and
            // visibility actions only when their values are given.
            this.ImageUrlAction = new SetAttributeAction(identifierInfo, this.Name, imageUrl, parentProperty?.MyRecordType.Name, "src", "img");

            if (refUrl != null)
                this.RefUrlAction = new SetAttributeAction(identifierInfo, this.Name, refUrl, parentProperty?.MyRecordType.Name, "href", "a");

            if (visible != null)
                this.VisibleAction = new SetVisibleAction(identifierInfo, this.Name, visible, parentProperty?.MyRecordType.Name, false);

            this.Tooltip = tooltip;
            this.CssClass = cssClass;
            this.AlternativeText = alternativeText;
            // Read back in CalculateLayoutInformation, cast to IdentifierDefinition, to supply the
            // parent name in the visibility key.
            ParentProperty = parentProperty;
        }

        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            var visibilityExpr = this.VisibleAction?.Expression;
            var visibilityExprExpr = this.VisibleAction?.Expr;

            // The CssClass line is emitted only when CssClass is set, while Tooltip and
            // AlternativeText are always emitted.
            return
$@"new Image
{BuildIndent(indent)}{{
{BuildIndent(indent)}  Name = {EscapeForCSharpString(this.Name)},
{BuildIndent(indent)}  HasLink = {(this.RefUrlAction != null ? "true" : "false")},
{BuildIndent(indent)}  AlternativeText = {EscapeForCSharpString(this.AlternativeText)},
{BuildIndent(indent)}  IsInRecord = {(this.IsInRecord ? "true" : "false")},
{BuildIndent(indent)}  Tooltip = {EscapeForCSharpString(this.Tooltip)},{(this.CssClass == null ? "" : $@"
{BuildIndent(indent)}  CssClass = {EscapeForCSharpString(this.CssClass)},")}
{BuildIndent(indent)}  IsVisible = {BuildIsVisible(visibilityExpr, visibilityExprExpr, ext)}
{BuildIndent(indent)}}}";
        }

        /// <summary>
        /// With no enclosing row or cell conditions, nothing is registered, and
        /// GetVisibilityForProperty returns no pages for this name.
        /// </summary>
        public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
            foreach (string expr in context.ContainingVisibilityExpressions)
                info.RegisterVisibilityForProperty(expr, this.Name, context.PageNo, ((IdentifierDefinition) this.ParentProperty)?.Name);
        }

        /// <summary>
        /// Images are not recorded in the property-to-page mapping.
        /// </summary>
        public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
        {
        }

        /// <summary>
        /// The check compares exact runtime types, so an instance of a subclass is not returned
        /// when Image is requested.
        /// </summary>
        public override object GetFirstElement<TType>()
        {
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

        public void AddAction(Actions.Action a)
        {
            // Only visibility actions can be added later; any other action type throws.
            if (a is SetVisibleAction action)
                this.VisibleAction = action;
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Yields source, link, then visibility, skipping the ones that were never set.
        /// </summary>
        public IEnumerable<Actions.Action> Actions
        {
            get
            {
                if (this.ImageUrlAction != null)
                    yield return this.ImageUrlAction;
                if (this.RefUrlAction != null)
                    yield return this.RefUrlAction;
                if (this.VisibleAction != null)
                    yield return this.VisibleAction;
            }
        }

        #endregion
    }
}
