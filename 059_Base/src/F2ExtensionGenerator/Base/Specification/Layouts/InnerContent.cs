using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility;


namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// Common base for elements that can sit inside a page, grid cell or list.
    /// </summary>
    public abstract class InnerContent : Base
    {
        public abstract void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null);

        public abstract string BuildLayoutConstructor(int indent, Layout layout, Extension ext);

        public abstract void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context);

        /// <summary>
        /// GetFirstElement and GetNextElement match the exact runtime type;
        /// GetNextElementWithInheritance also matches subclasses and interfaces.
        /// </summary>
        public abstract object GetFirstElement<TType>() where TType : class;
        public abstract IEnumerable<TType> GetNextElement<TType>() where TType : class;
        public abstract IEnumerable<TType> GetNextElementWithInheritance<TType>() where TType : class;
    }
}
