/*
 * Defines the layout tree that a specification is parsed into: pages, panels, record layouts,
 * rows, signature panels and tables. Each node forwards three tree walks to its children. One
 * fills a property-to-page mapping, one collects layout information, and one finds elements by
 * type. Each node also emits C# source text that rebuilds the same node at run time. The
 * layout-information walk shares one LayoutInformationContext, whose
 * ContainingVisibilityExpressions stack is pushed before a conditionally visible child is visited
 * and popped after it. PageWebActionRetryLogic turns retry settings into constructor source, and
 * parses them back from their names.
 */
using PrivaVia;
using PrivaVia.Functional;
using PrivaVia.F2.UIRules;
using System.Collections.Generic;
using System.Linq;
using System;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
  /// <summary>
  /// A page is a root of the tree; it holds one Content subtree plus web actions and validators,
  /// and is not itself an InnerContent.
  /// </summary>
  public class Page : Base
  {
    public static string NameXmlName = "Name";

    public string Title { get; set; }

    public string Name { get; set; }

    public int PageNumber { get; set; }

    public string VisibleExpr { get; set; }

    public bool IsSummaryPage { get; set; }

    public string OnLoad { get; set; }

    public InnerContent Content { get; set; }

    public List<F2ExtensionGenerator.Base.Specification.InternalValidators.InlineValidation> InlineValidations { get; set; }

    public List<F2ExtensionGenerator.Base.Specification.ExternalValidators.ExternalValidation> ExternalValidations { get; set; }

    public List<WebAction> WebActions { get; set; }

    public string WebActionsLoadingMessage { get; set; }

    /// <summary>
    /// The page number is passed through unchanged to every nested node, so all fields under this
    /// page map to pageNo; a page without content adds nothing.
    /// </summary>
    public void CalculatePropertyName2PageMapping(
      Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping,
      int pageNo,
      FieldBase parentProperty = null)
    {
      if (this.Content == null)
        return;
      this.Content.CalculatePropertyName2PageMapping(mapping, pageNo, parentProperty);
    }

    /// <summary>
    /// Produces object-initializer source for a Page. Booleans go through ToString().ToLower(), so
    /// True becomes the C# literal true. CssClass and OnLoad lines appear only when set, leaving
    /// those properties at their defaults in the generated code. Content and each web action are
    /// rendered at indent level 3, and the web actions are joined with commas. layout and ext are
    /// only forwarded to children.
    /// </summary>
    public string BuildLayoutConstructor(Layout layout, Extension ext) => "new Page\r\n      {\r\n        IsSummaryPage = " + this.IsSummaryPage.ToString().ToLower() + ",\r\n        Title = " + Base.EscapeForCSharpString(this.Title) + ",\r\n        Name = " + Base.EscapeForCSharpString(this.Name) + "," + (this.CssClass != null ? "\r\n        CssClass = " + Base.EscapeForCSharpString(this.CssClass) + "," : "") + (this.OnLoad != null ? "\r\n        OnLoad = " + Base.EscapeForCSharpString(this.OnLoad) + "," : "") + "\r\n        Content = " + (this.Content != null ? this.Content.BuildLayoutConstructor(3, layout, ext) : "null") + ",\r\n        WebActions = new List<WebAction>\r\n        {\r\n" + string.Join(",\n", this.WebActions.Select<WebAction, string>(wa => wa.BuildLayoutConstructor(3, layout, ext))) + "\r\n        },\r\n        WebActionsLoadingMessage = " + Base.EscapeForCSharpString(this.WebActionsLoadingMessage) + ",\r\n      }";

    /// <summary>
    /// Content is visited before the web actions, and both write into the same info and context.
    /// WebActions is enumerated without a null check, so it must be set before this is called.
    /// </summary>
    public void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
    {
      this.Content?.CalculateLayoutInformation(info, context);
      foreach (WebAction webAction in this.WebActions)
        webAction.CalculateLayoutInformation(info, context);
    }

    /// <summary>
    /// The match is on the exact runtime type, so a subclass of T is not found here. Otherwise the
    /// search goes depth-first into Content and yields null when nothing matches.
    /// </summary>
    public object GetFirstElement<T>() where T : class
    {
      if (typeof (T) == this.GetType())
        return this;
      return this.Content == null ? null : this.Content.GetFirstElement<T>();
    }

    /// <summary>
    /// A lazy iterator: the page itself comes first when its exact type is T, then every match from
    /// Content in tree order.
    /// </summary>
    public IEnumerable<T> GetNextElement<T>() where T : class
    {
      Page page = this;
      if (typeof (T) == page.GetType())
        yield return page as T;
      if (page.Content != null)
      {
        foreach (T obj in page.Content.GetNextElement<T>())
          yield return obj;
      }
    }

    /// <summary>
    /// Runs two separate exact-type walks, so all DataFields come before all ListFields. For
    /// example, content holding ListField A and then DataField B yields B, then A.
    /// </summary>
    public IEnumerable<FieldBase> GetAllDataFieldOrListField()
    {
      if (this.Content != null)
        return Enumerable.Cast<FieldBase>(this.Content.GetNextElement<DataField>()).Concat<FieldBase>(Enumerable.Cast<FieldBase>(this.Content.GetNextElement<ListField>()));
      return Enumerable.Empty<FieldBase>();
    }
  }

  /// <summary>
  /// Holds one retry setting per navigation situation. The properties are private, so the settings
  /// leave this class only as constructor source from BuildLayout.
  /// </summary>
  public class PageWebActionRetryLogic
  {
    private PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum Default { get; set; }

    private PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum OnReload { get; set; }

    private PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum FromNextPage { get; set; }

    private PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum FromPreviousPageExceptFirst { get; set; }

    /// <summary>
    /// With one value, that value also becomes the setting for reload, forward and backward
    /// navigation.
    /// </summary>
    public PageWebActionRetryLogic(PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum @default)
    {
      this.Default = @default;
      this.OnReload = this.Default;
      this.FromNextPage = this.Default;
      this.FromPreviousPageExceptFirst = this.Default;
    }

    /// <summary>
    /// The parameter order matches the argument order that BuildLayout writes, which matters
    /// because the generated call is positional; onRefresh is stored as OnReload.
    /// </summary>
    public PageWebActionRetryLogic(
      PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum @default,
      PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum onRefresh,
      PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum fromNextPage,
      PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum fromPreviousPageExceptFirst)
    {
      this.Default = @default;
      this.OnReload = onRefresh;
      this.FromNextPage = fromNextPage;
      this.FromPreviousPageExceptFirst = fromPreviousPageExceptFirst;
    }

    /// <summary>
    /// With every setting AlwaysRetry, this yields "new
    /// PageWebActionRetryLogic(PageWebActionRetryLogicEnum.AlwaysRetry, …)" four times over. The
    /// names are unqualified, so the generated code needs the enum's namespace in scope.
    /// </summary>
    public string BuildLayout() => "new PageWebActionRetryLogic(" + this.EnumToLayoutString(this.Default) + ", " + this.EnumToLayoutString(this.OnReload) + ", " + this.EnumToLayoutString(this.FromNextPage) + ", " + this.EnumToLayoutString(this.FromPreviousPageExceptFirst) + ")";

    /// <summary>
    /// Any value other than the four named members, such as an integer cast to the enum, throws
    /// NotImplementedException.
    /// </summary>
    private string EnumToLayoutString(PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum value)
    {
      switch (value)
      {
        case PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum.AlwaysRetry:
          return "PageWebActionRetryLogicEnum.AlwaysRetry";
        case PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum.DoNothing:
          return "PageWebActionRetryLogicEnum.DoNothing";
        case PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum.RetryOnError:
          return "PageWebActionRetryLogicEnum.RetryOnError";
        case PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum.ShowButtonOnError:
          return "PageWebActionRetryLogicEnum.ShowButtonOnError";
        default:
          throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Any other string, null included, falls to the default
    /// branch and returns an empty nullable instead of throwing.
    /// </summary>
    public static PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum? StringToPageWebActionRetryLogicEnum(
      string value)
    {
      switch (value)
      {
        case "AlwaysRetry":
          return new PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum?(PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum.AlwaysRetry);
        case "DoNothing":
          return new PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum?(PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum.DoNothing);
        case "RetryOnError":
          return new PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum?(PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum.RetryOnError);
        case "ShowButtonOnError":
          return new PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum?(PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum.ShowButtonOnError);
        default:
          return new PrivaVia.F2.SelfService.Common.PageWebActionRetryLogicEnum?();
      }
    }
  }

  /// <summary>
  /// A container with a single Content child, an optional navigation and an optional visibility
  /// action.
  /// </summary>
  public class Panel : InnerContent, IActionItem
  {
    public InnerContent Content { get; set; }

    public string Title { get; set; }

    public string Name { get; set; }

    public Navigation Navigation { get; set; }

    public F2ExtensionGenerator.Base.Specification.Actions.SetVisibleAction SetVisibleAction { get; set; }

    /// <summary>
    /// Yields at most one action, the visibility action, when it is set.
    /// </summary>
    IEnumerable<F2ExtensionGenerator.Base.Specification.Actions.Action> IActionItem.Actions
    {
      get
      {
        if (this.SetVisibleAction != null)
          yield return this.SetVisibleAction;
      }
    }

    /// <summary>
    /// Throws NotImplementedException for every action, unlike Row.AddAction.
    /// </summary>
    void IActionItem.AddAction(F2ExtensionGenerator.Base.Specification.Actions.Action a) => throw new NotImplementedException();

    /// <summary>
    /// Returns the zero-based position in layout.Pages of the single page with this name. For pages
    /// [Intro, Details], "Details" gives 1. No match, or more than one, throws ParserException.
    /// </summary>
    private int GetPageNumberFromName(string name, Layout layout)
    {
      List<Page> list = layout.Pages.Where<Page>(p => p.Name == name).ToList<Page>();
      if (list.Count == 1)
        return layout.Pages.IndexOf(list[0]);
      if (list.Count == 0)
        throw new ParserException("Could not find a page with the name: " + name);
      throw new ParserException("There are multiple pages with the name: " + name);
    }

    /// <summary>
    /// Hands Navigation a resolver, so navigation targets written as page names become page
    /// indexes; without a navigation the literal null is emitted.
    /// </summary>
    private string BuildNavigationFrontEnd(Layout layout) => this.Navigation.IsNotNull<Navigation>() ? this.Navigation.BuildFrontEnd(title => this.GetPageNumberFromName(title, layout)) : "null";

    public override void CalculatePropertyName2PageMapping(
      Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping,
      int pageNo,
      FieldBase parentProperty = null)
    {
      if (this.Content == null)
        return;
      this.Content.CalculatePropertyName2PageMapping(mapping, pageNo, parentProperty);
    }

    /// <summary>
    /// The emitted Name gets a "_box" suffix, so "address" becomes "address_box". Content is
    /// rendered one indent level deeper. Both IsVisible arguments are null when there is no
    /// SetVisibleAction.
    /// </summary>
    public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext) => "new Panel\r\n" + Base.BuildIndent(indent) + "{\r\n" + Base.BuildIndent(indent) + "  Title = " + Base.EscapeForCSharpString(this.Title) + "," + (this.CssClass != null ? "\r\n" + Base.BuildIndent(indent) + "  CssClass = " + Base.EscapeForCSharpString(this.CssClass) + "," : "") + "\r\n" + Base.BuildIndent(indent) + "  Content = " + (this.Content != null ? this.Content.BuildLayoutConstructor(indent + 1, layout, ext) : "null") + ",\r\n" + Base.BuildIndent(indent) + "  Name = " + Base.EscapeForCSharpString(this.Name + "_box") + ",\r\n" + Base.BuildIndent(indent) + "  Navigation = " + this.BuildNavigationFrontEnd(layout) + ",\r\n" + Base.BuildIndent(indent) + "  IsVisible = " + InnerContent.BuildIsVisible(this.SetVisibleAction?.Expression, this.SetVisibleAction?.Expr, ext) + ",\r\n" + Base.BuildIndent(indent) + "  IsInRecord = " + this.IsInRecord.ToString().ToLower() + "\r\n" + Base.BuildIndent(indent) + "}";

    /// <summary>
    /// The early return when Content is null comes before any push, so the stack is not touched.
    /// Push and pop share the same null test, which keeps the stack balanced, so nodes inside see
    /// the panel's visibility condition and siblings after the panel do not.
    /// </summary>
    public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
    {
      if (this.Content == null)
        return;
      if (this.SetVisibleAction != null)
        context.ContainingVisibilityExpressions.Push(this.SetVisibleAction.Expr);
      this.Content.CalculateLayoutInformation(info, context);
      if (this.SetVisibleAction == null)
        return;
      context.ContainingVisibilityExpressions.Pop();
    }

    public override object GetFirstElement<T>()
    {
      if (typeof (T) == this.GetType())
        return this;
      return this.Content == null ? null : this.Content.GetFirstElement<T>();
    }

    /// <summary>
    /// Exact-type match, as in Page.GetNextElement: a Panel subclass does not count as a Panel
    /// here.
    /// </summary>
    public override IEnumerable<T> GetNextElement<T>()
    {
      if (typeof (T) == this.GetType())
        yield return this as T;
      if (this.Content != null)
      {
        foreach (T obj in this.Content.GetNextElement<T>())
          yield return obj;
      }
    }

    /// <summary>
    /// Uses `is T`, so base classes and interfaces such as IActionItem also match; the subtree is
    /// then searched the same way.
    /// </summary>
    public override IEnumerable<T> GetNextElementWithInheritance<T>()
    {
      if (this is T)
        yield return this as T;
      if (this.Content != null)
      {
        foreach (T obj in this.Content.GetNextElementWithInheritance<T>())
          yield return obj;
      }
    }
  }

  public class PanelDocument
  {
    public string Name { get; set; }
  }

  /// <summary>
  /// Wraps a content subtree and emits it under a suffixed name; it adds no visibility handling.
  /// </summary>
  public class RecordLayout : InnerContent
  {
    public string Name { get; set; }

    public InnerContent Content { get; set; }

    public override void CalculatePropertyName2PageMapping(
      Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping,
      int pageNo,
      FieldBase parentProperty = null)
    {
      if (this.Content == null)
        return;
      this.Content.CalculatePropertyName2PageMapping(mapping, pageNo, parentProperty);
    }

    /// <summary>
    /// The suffix turns "items" into "items_list_layout". No CssClass line is written for this
    /// node.
    /// </summary>
    public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext) => "new RecordLayout\r\n" + Base.BuildIndent(indent) + "{\r\n" + Base.BuildIndent(indent) + "  Content = " + (this.Content != null ? this.Content.BuildLayoutConstructor(indent + 1, layout, ext) : "null") + ",\r\n" + Base.BuildIndent(indent) + "  Name = " + Base.EscapeForCSharpString(this.Name + "_list_layout") + "\r\n" + Base.BuildIndent(indent) + "}";

    /// <summary>
    /// The context is passed on unchanged, so record content inherits only the visibility
    /// expressions already on the stack.
    /// </summary>
    public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
    {
      if (this.Content == null)
        return;
      this.Content.CalculateLayoutInformation(info, context);
    }

    public override object GetFirstElement<T>()
    {
      if (typeof (T) == this.GetType())
        return this;
      return this.Content == null ? null : this.Content.GetFirstElement<T>();
    }

    public override IEnumerable<T> GetNextElement<T>()
    {
      if (typeof (T) == this.GetType())
        yield return this as T;
      if (this.Content != null)
      {
        foreach (T obj in this.Content.GetNextElement<T>())
          yield return obj;
      }
    }

    public override IEnumerable<T> GetNextElementWithInheritance<T>()
    {
      if (this is T)
        yield return this as T;
      if (this.Content != null)
      {
        foreach (T obj in this.Content.GetNextElementWithInheritance<T>())
          yield return obj;
      }
    }
  }

  /// <summary>
  /// A row of cells inside a grid, with an optional visibility action.
  /// </summary>
  public class Row : Base, IActionItem
  {
    public List<Cell> Cells { get; set; }

    public F2ExtensionGenerator.Base.Specification.Actions.SetVisibleAction SetVisibleAction { get; set; }

    public string Name { get; set; }

    IEnumerable<F2ExtensionGenerator.Base.Specification.Actions.Action> IActionItem.Actions
    {
      get
      {
        if (this.SetVisibleAction != null)
          yield return this.SetVisibleAction;
      }
    }

    /// <summary>
    /// Cells starts empty, so the "new Row()" branch below is reached only if Cells is later set to
    /// null.
    /// </summary>
    public Row() => this.Cells = new List<Cell>();

    /// <summary>
    /// columnCount comes from the enclosing grid (Table passes its ColumnCount), not from
    /// Cells.Count. Each cell is rendered two indent levels deeper and prefixed with its own
    /// indent. The Name gets the "_box" suffix, as a panel's does.
    /// </summary>
    public string BuildLayoutConstructor(int indent, int columnCount, Layout layout, Extension ext) => this.Cells == null ? "new Row()" : "new Row\r\n" + Base.BuildIndent(indent) + "{\r\n" + Base.BuildIndent(indent) + "  ColumnCount = " + columnCount.ToString() + "," + (this.CssClass != null ? "\r\n" + Base.BuildIndent(indent) + "  CssClass = " + Base.EscapeForCSharpString(this.CssClass) + "," : "") + "\r\n" + Base.BuildIndent(indent) + "  Name = " + Base.EscapeForCSharpString(this.Name + "_box") + ",\r\n" + Base.BuildIndent(indent) + "  IsVisible = " + InnerContent.BuildIsVisible(this.SetVisibleAction?.Expression, this.SetVisibleAction?.Expr, ext) + ",\r\n" + Base.BuildIndent(indent) + "  Cells = new List<Cell>\r\n" + Base.BuildIndent(indent) + "  {\r\n" + string.Join(",\r\n", this.Cells.Select<Cell, string>(c => Base.BuildIndent(indent + 2) + c.BuildLayoutConstructor(indent + 2, layout, ext))) + "\r\n" + Base.BuildIndent(indent) + "  }\r\n" + Base.BuildIndent(indent) + "}";

    /// <summary>
    /// The `as` cast means an action that is not a SetVisibleAction clears the current one. A
    /// second SetVisibleAction replaces the first, so a row keeps at most one.
    /// </summary>
    public void AddAction(
      F2ExtensionGenerator.Base.Specification.Actions.Action a)
    {
      this.SetVisibleAction = a as F2ExtensionGenerator.Base.Specification.Actions.SetVisibleAction;
    }
  }

  /// <summary>
  /// A leaf node with no child content.
  /// </summary>
  public class SignaturePanel : InnerContent
  {
    public const string AutoNavigateToNextPageXmlName = "AutoNavigateToNextPage";

    public SignaturePanel.AutoNavigateToNextPageType AutoNavigateToNextPage { get; private set; }

    public SignaturePanel(
      SignaturePanel.AutoNavigateToNextPageType autoNavigateToNextPage)
    {
      this.AutoNavigateToNextPage = autoNavigateToNextPage;
    }

    /// <summary>
    /// A signature panel holds no properties, so it adds nothing to the mapping.
    /// </summary>
    public override void CalculatePropertyName2PageMapping(
      Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping,
      int pageNo,
      FieldBase parentProperty = null)
    {
    }

    /// <summary>
    /// The doubled braces are literal braces for string.Format. The enum is formatted by name, so
    /// Always gives "SignaturePanel.AutoNavigateToNextPageType.Always". The generated code reads a
    /// variable named context, so it only compiles where one is in scope.
    /// </summary>
    public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext) => string.Format("new SignaturePanel {{ ProcessInformation = context.ProcessInformation, AutoNavigateToNextPage = {0}.{1}.{2} ", "SignaturePanel", "AutoNavigateToNextPageType", this.AutoNavigateToNextPage) + (this.CssClass != null ? ", CssClass = " + Base.EscapeForCSharpString(this.CssClass) : "") + "}";

    /// <summary>
    /// Records the page currently being walked as the signature page; when several signature panels
    /// are visited, the last one wins.
    /// </summary>
    public override void CalculateLayoutInformation(
      LayoutInformation info,
      LayoutInformationContext context)
    {
      int? nullable = new int?(context.PageNo);
      info.SignaturePageNo = nullable;
    }

    /// <summary>
    /// Matches through `is`, so interfaces and base types count, unlike the exact check in
    /// GetNextElement; on no match it returns default(T).
    /// </summary>
    public override object GetFirstElement<T>() => this is T t ? t : default (T);

    public override IEnumerable<T> GetNextElement<T>()
    {
      SignaturePanel signaturePanel = this;
      if (typeof (T) == signaturePanel.GetType() && signaturePanel is T signaturePanel1)
        yield return signaturePanel1;
    }

    public override IEnumerable<T> GetNextElementWithInheritance<T>()
    {
      SignaturePanel signaturePanel = this;
      if (signaturePanel is T signaturePanel1)
        yield return signaturePanel1;
    }

    public enum AutoNavigateToNextPageType
    {
      Always,
      DontSend,
      Never,
    }
  }

  /// <summary>
  /// A grid with optional header cells. This class walks the header cells and then defers to Grid
  /// for the rows.
  /// </summary>
  public class Table : Grid
  {
    public List<Cell> Head { get; set; }

    /// <summary>
    /// Counts header cells, giving 0 when there is no header.
    /// </summary>
    public int HeadColumnCount => this.Head?.Count ?? 0;

    /// <summary>
    /// Creates the header list on first use, so Head stays null for tables without a header.
    /// </summary>
    public void AddHeadCell(Cell cell)
    {
      if (this.Head == null)
        this.Head = new List<Cell>();
      this.Head.Add(cell);
    }

    /// <summary>
    /// Header cells come before the rows, and cells without content are skipped; every field maps
    /// to the same pageNo.
    /// </summary>
    public override void CalculatePropertyName2PageMapping(
      Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping,
      int pageNo,
      FieldBase parentProperty = null)
    {
      if (this.Head != null)
      {
        foreach (Cell cell in this.Head)
        {
          if (cell.Content != null)
            cell.Content.CalculatePropertyName2PageMapping(mapping, pageNo, parentProperty);
        }
      }
      base.CalculatePropertyName2PageMapping(mapping, pageNo, parentProperty);
    }

    /// <summary>
    /// When Rows is null the output is a bare "new Table()", which also drops the header and
    /// CssClass. Every row is given the table's ColumnCount.
    /// </summary>
    public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
    {
      if (this.Rows == null)
        return "new Table()";
      string headConstructor = "null";
      // The header text ends with a line break because it is written last, right before the
      // closing brace.
      if (this.Head != null)
        headConstructor = "new List<Cell>\r\n" + Base.BuildIndent(indent) + "  {\r\n        " + string.Join(",\r\n", this.Head.Select<Cell, string>(c => Base.BuildIndent(indent + 2) + c.BuildLayoutConstructor(indent + 2, layout, ext))) + "\r\n" + Base.BuildIndent(indent) + "  }\r\n";
      // When there is no header, "null" is followed directly by the closing brace on the same
      // line.
      return "new Table \r\n" + Base.BuildIndent(indent) + "{" + (this.CssClass != null ? "\r\n" + Base.BuildIndent(indent) + "  CssClass = " + Base.EscapeForCSharpString(this.CssClass) + "," : "") + "\r\n" + Base.BuildIndent(indent) + "  IsInRecord = " + this.IsInRecord.ToString().ToLower() + ",\r\n" + Base.BuildIndent(indent) + "  HeadColumnCount = " + this.HeadColumnCount.ToString() + ",\r\n" + Base.BuildIndent(indent) + "  Rows = new List<Row>\r\n" + Base.BuildIndent(indent) + "  {\r\n" + string.Join(",\r\n", this.Rows.Select<Row, string>(r => Base.BuildIndent(indent + 2) + r.BuildLayoutConstructor(indent + 2, this.ColumnCount, layout, ext))) + "\r\n" + Base.BuildIndent(indent) + "  },\r\n" + Base.BuildIndent(indent) + "  Head = " + headConstructor + Base.BuildIndent(indent) + "}";
    }

    /// <summary>
    /// Each header cell's visibility expression is pushed just around that cell's content and
    /// popped right after it, so the next cell and the rows handled by base do not inherit it.
    /// </summary>
    public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
    {
      if (this.Head != null)
      {
        foreach (Cell cell in this.Head)
        {
          if (cell.Content != null)
          {
            if (cell.SetVisibleAction != null)
              context.ContainingVisibilityExpressions.Push(cell.SetVisibleAction.Expr);
            cell.Content.CalculateLayoutInformation(info, context);
            if (cell.SetVisibleAction != null)
              context.ContainingVisibilityExpressions.Pop();
          }
        }
      }
      base.CalculateLayoutInformation(info, context);
    }

    /// <summary>
    /// Searches the header cells in order, then the rows through base, and returns the first
    /// non-null hit.
    /// </summary>
    public override object GetFirstElement<T>()
    {
      if (typeof (T) == this.GetType())
        return this;
      if (this.Head != null)
      {
        foreach (Cell cell in this.Head)
        {
          if (cell.Content != null)
          {
            object firstElement = cell.Content.GetFirstElement<T>();
            if (firstElement != null)
              return firstElement;
          }
        }
      }
      return base.GetFirstElement<T>();
    }

    /// <summary>
    /// When T is exactly Cell, the header cells themselves are yielded and their contents are not
    /// searched; for any other T, the contents are searched instead. Row matches follow from base.
    /// </summary>
    public override IEnumerable<T> GetNextElement<T>()
    {
      if (typeof (T) == this.GetType())
        yield return this as T;
      if (this.Head != null)
      {
        foreach (Cell c in this.Head)
        {
          if (typeof (Cell) == typeof (T))
            yield return c as T;
          else if (c.Content != null)
          {
            foreach (T obj in c.Content.GetNextElement<T>())
              yield return obj;
          }
        }
      }
      foreach (T obj in base.GetNextElement<T>())
        yield return obj;
    }

    /// <summary>
    /// Unlike GetNextElement, a header cell that matches T is yielded and its content is still
    /// searched, since the content may hold further T instances.
    /// </summary>
    public override IEnumerable<T> GetNextElementWithInheritance<T>()
    {
      if (this is T)
        yield return this as T;
      if (this.Head != null)
      {
        foreach (Cell c in this.Head)
        {
          if (c is T)
            yield return c as T;
          if (c != null && c.Content != null)
          {
            foreach (T obj in c.Content.GetNextElementWithInheritance<T>())
              yield return obj;
          }
        }
      }
      foreach (T obj in base.GetNextElementWithInheritance<T>())
        yield return obj;
    }
  }
}
