/*
 * Abstract base for elements placed inside a layout page or cell. Each one supplies a page-mapping
 * pass, a layout-information pass, C# initializer generation and three ways of finding nested
 * elements by type.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility;


namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    public abstract class InnerContent : Base
    {
        public abstract void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null);

        public abstract string BuildLayoutConstructor(int indent, Layout layout, Extension ext);

        public abstract void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context);

        /// <summary>
        /// The generated IsVisible value: null (always visible) without an expression, else a
        /// function of the model and the record the element sits in.
        /// </summary>
        public static string BuildIsVisible(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr expression, string expr, Extension ext)
        {
            if (expression == null)
                return "null";
            // The generator gets the extension, a null argument and the prefixes "model." and
            // "record.", which match the parameter names of the returned lambda.
            var generator = new Actions.CSharpLayoutExpressionGenerator(ext, null, "model.", "record.");
            return "(model, record) => " + generator.GenerateCode(expression);
        }

        /// <summary>
        /// In GeoPanel and Grid, GetFirstElement and GetNextElement match the exact runtime type,
        /// while GetNextElementWithInheritance uses the is test.
        /// </summary>
        public abstract object GetFirstElement<TType>() where TType : class;
        public abstract IEnumerable<TType> GetNextElement<TType>() where TType : class;
        public abstract IEnumerable<TType> GetNextElementWithInheritance<TType>() where TType : class;
    }
}
