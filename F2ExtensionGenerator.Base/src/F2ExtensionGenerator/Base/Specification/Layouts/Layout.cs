/*
 * Holds the pages of a layout and its navigation panel, and runs whole-layout passes page by page,
 * giving each page its zero-based index.
 */
using System.Collections.Generic;
using CuttingEdge.Conditions;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    public class Layout
    {
        /// <summary>
        /// As a struct with only these two fields, default value equality puts keys with the same
        /// name and parent name into one dictionary entry.
        /// </summary>
        public struct PropertyToPageMappingKey
        {
            public string Name { get; set; }
            public string ParentName { get; set; }

            public PropertyToPageMappingKey(string name, string parentName)
            {
                this.Name = name;
                this.ParentName = parentName;
            }
        }

        public NavigationPanelInformation NavigationPanel {
            get;
            set;
        }
        public List<Page> Pages { get; set; }

        public Layout()
        {
            Pages = new List<Page>();
        }

        public LayoutInformation CalculateLayoutInformation(IExtensionIdentifierInfo identifierInfo)
        {
            var res = new LayoutInformation();

            for (int i = 0; i < Pages.Count; i++)
            {
                var page = Pages[i];

                // Each page gets a fresh context, so visibility expressions never carry over from
                // one page to the next.
                var context = new LayoutInformationContext(i, identifierInfo);

                page.CalculateLayoutInformation(res, context);
            }

            // PageCount is set only after the loop, so it is still 0 during the walk; visibility
            // lookups work only on the returned result.
            res.PageCount = Pages.Count;

            return res;
        }

        public TType GetFirstElement<TType>() where TType : class
        {
            foreach (var page in this.Pages)
            {
                // Pages return object, and the pattern test skips null and anything that is not
                // TType, so the first page with a match wins.
                if (page.GetFirstElement<TType>() is TType res)
                    return res;
            }

            return null;
        }
        public IEnumerable<TType> GetNextElement<TType>() where TType : class
        {
            foreach (var page in this.Pages)
                foreach (var next in page.GetNextElement<TType>())
                    yield return next;
        }
    }
}
