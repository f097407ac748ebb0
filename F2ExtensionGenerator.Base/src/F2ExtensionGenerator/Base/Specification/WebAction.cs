/*
 * Describes a web action: a web service call placed on a page or inside a field. During layout
 * calculation the action records its page number and adds itself to the layout information's web
 * actions. It also writes itself into the generated layout as a C# object initializer. The element
 * lookups let a walk over the layout tree find it by exact type, or by any type it inherits or
 * implements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.SelfService.Common;
using F2ExtensionGenerator.Base.Specification.Layouts;

namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// A call to an external web service from a field or a page; its outputs fill fields of the
    /// model.
    /// </summary>
    public class WebAction : InnerContent
    {
        /// <summary>
        /// A new GUID is made for each instance, so every build of the specification gives new ids
        /// in the generated layout.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();
        public string Title { get; set; }
        public string PropertyName { get; set; }
        public string Url { get; set; }
        public HttpMethodType Method { get; set; }
        public FormatType Format { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; }
        public List<Output> Outputs { get; set; }
        public string Receiver { get; set; }
        public string Secret { get; set; }
        public string OnLoad { get; set; }
        public bool IsPageWebAction { get; set; }
        public PageWebActionRetryLogic PageWebActionRetryLogic { get; set; }
        public PageWebActionExecuteOnEnum PageWebActionExecuteOn { get; set; }

        /// <summary>
        /// The page the web action is on; set while the layout information is calculated.
        /// </summary>
        public int PageNumber { get; set; }

        public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
        {
        }

        /// <summary>
        /// Only the id, title, optional CSS class and OnLoad, record flag, page flag, execution
        /// moment and retry logic are written. The URL, method, format, properties, outputs,
        /// receiver and secret are not part of this initializer. Booleans are lowercased so that
        /// True becomes the C# literal true. A missing retry logic is written as the literal null.
        /// </summary>
        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            return "new WebAction\r\n" + BuildIndent(indent) + "{" +
                "\r\n" + BuildIndent(indent) + "  Id = " + EscapeForCSharpString(this.Id) + "," +
                "\r\n" + BuildIndent(indent) + "  Title = " + EscapeForCSharpString(this.Title) + "," + (this.CssClass != null ? "\r\n" + BuildIndent(indent) + "  CssClass = " + EscapeForCSharpString(this.CssClass) + "," : "") +
                (this.OnLoad != null ? "\r\n" + BuildIndent(indent) + "  OnLoad = " + EscapeForCSharpString(this.OnLoad) + "," : "") +
                "\r\n" + BuildIndent(indent) + "  IsInRecord = " + this.IsInRecord.ToString().ToLower() + "," +
                "\r\n" + BuildIndent(indent) + "  IsPageWebAction = " + this.IsPageWebAction.ToString().ToLower() + "," +
                "\r\n" + BuildIndent(indent) + "  ExecuteOn = PageWebActionExecuteOnEnum." + this.PageWebActionExecuteOn + "," +
                "\r\n" + BuildIndent(indent) + "  RetryLogic = " + (this.PageWebActionRetryLogic?.BuildLayout() ?? "null") +
                "\r\n" + BuildIndent(indent) + "}";
        }

        /// <summary>
        /// Keeps the page number from the context and adds the action to the layout information on
        /// each call.
        /// </summary>
        public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
            this.PageNumber = context.PageNo;
            info.WebActions.Add(this);
        }

        /// <summary>
        /// Compares types exactly, so asking for a base type or an interface of WebAction returns
        /// null here.
        /// </summary>
        public override object GetFirstElement<TType>()
        {
            return typeof(TType) == this.GetType() ? this : null;
        }

        /// <summary>
        /// Yields this action at most once, and only on an exact type match.
        /// </summary>
        public override IEnumerable<TType> GetNextElement<TType>()
        {
            if (typeof(TType) == this.GetType())
                yield return this as TType;
        }

        /// <summary>
        /// Unlike GetNextElement, this also matches any base class or interface that WebAction has.
        /// </summary>
        public override IEnumerable<TType> GetNextElementWithInheritance<TType>()
        {
            if (this is TType)
                yield return this as TType;
        }
    }
}
