/*
 * Turns the Layout section of an extension XML document into a tree of pages and content objects,
 * checking the result as it goes. ParseLayout walks every Page element in document order and
 * numbers it from zero. ParsePage reads the page's attributes, validations and page web actions,
 * then passes its content element to ParseInnerContent. ParseInnerContent picks a parser by
 * element name, and the container parsers (grid, stack panel, table, panel, data field list, row,
 * cell) call back into it, carrying the parent property and a read-only expression that a level
 * may replace through GetReadOnlyValue. Rows, cells, panels and texts each get a fresh GUID string
 * as their Name, which is also handed to CreateSetVisibleActionFromVisibleAttribute; problems go
 * to ErrorHandler, and text ids are collected on the shared SubmissionExtension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PrivaVia.Linq;
using PrivaVia.Utility.XmlExtensions;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.InternalValidators;
using F2ExtensionGenerator.Base.Specification.Layouts;
using F2ExtensionGenerator.Base.Specification.Properties;

using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;

namespace F2ExtensionGenerator.Base.Parser
{
    public partial class XmlDocumentExtensionParser
    {
        #region Layout
        /// <summary>
        /// The navigation panel is parsed before any page, then pages are added in document order,
        /// and only after the whole list exists are the first/last visibility rule and the
        /// list-field layout validation applied.
        /// </summary>
        private Layout ParseLayout(XmlDocument extensionXml, SubmissionExtension ext)
        {
            Layout layout = new Layout
                                {
                                    NavigationPanel = ParseNavigationPanel(extensionXml)
                                };
            // The lambda captures this counter and post-increments it, so pages are numbered from
            // zero: three Page elements get numbers 0, 1 and 2.
            int pageNumber = 0;
            ForeachElementInXPath(extensionXml, "//x:F2Extension/x:Layout/x:Page",
            (pageElement) =>
                {
                    Page page = ParsePage(pageElement, ext, pageNumber++);
                    layout.Pages.Add(page);
                });

            // The first page is checked whenever there is at least one page, the last only when
            // there are two or more, so a single page is checked once as the first; with pages
            // 0..2 a Visible on page 1 is allowed, but on page 0 or 2 it is reported.
            if ((layout.Pages.Count > 0 && layout.Pages.First().VisibleExpr != null) ||
                (layout.Pages.Count > 1 && layout.Pages.Last().VisibleExpr != null))
                ErrorHandler.handleError("The first and last Page elements of a Layout cannot have Visible expression attributes.");

            // Runs after every page is in layout.Pages, so the validator sees the complete page
            // list.
            ExtensionValidator.ValidatePageListfieldsLayout(layout, ext);
            return layout;
        }

        /// <summary>
        /// A missing element yields a default ThanksPage; ExistingView needs a PageName attribute,
        /// while PageTitle stays null when no PageTitle child exists.
        /// </summary>
        private ThanksPage ParseThanksPage(XmlElement pageElement)
        {
            if (pageElement == null) return new ThanksPage();

            XmlElement existingViewElement = pageElement.SelectSingleElement("x:ExistingView", NSMgr);

            ThanksPage.ExistingViewType existingView = null;
            if (existingViewElement != null)
                existingView =
                    new ThanksPage.ExistingViewType(GetRequiredAttributeValue(existingViewElement, "PageName"));

            string pageTitle = pageElement.SelectSingleElement("x:PageTitle", NSMgr)?.InnerText;

            return new ThanksPage(existingView, pageTitle);
        }

        private Page ParsePage(XmlElement pageElement, SubmissionExtension ext, int pageNumber)
        {
            // The page content is the first child element whose Name is neither Validations nor
            // PageWebActions; any later content elements are not parsed, and when there is none
            // ParseInnerContent returns null for Content.
            XmlElement pageContent = pageElement.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(xmlElement => xmlElement.Name != "Validations" && xmlElement.Name != "PageWebActions");

            // The context text uses the zero-based page number, so problems on the first page are
            // reported as "on page #0".
            CheckValidations(pageElement, ext, $"on page #{pageNumber}");

            List<WebAction> webActions = new List<WebAction>();
            // Page-level web actions are parsed with no parent property and the flag set to true,
            // whereas a WebAction appearing as inline content passes false.
            foreach (XmlElement webActionElement in pageElement.SelectElements("x:PageWebActions/x:WebAction", NSMgr))
                webActions.Add(ParseWebAction(webActionElement, null, true));

            // Content and validations are parsed inside this initializer, so any errors from
            // nested elements are raised before the page-level checks below; IsSummaryPage is
            // false when the attribute is absent, and the loading message is read from the first
            // PageWebActions child.
            Page page = new Page
                            {
                                Name = GetOptionalAttributeValue(pageElement, Page.NameXmlName),
                                Title = GetOptionalAttributeValue(pageElement, "Title"),
                                PageNumber = pageNumber,
                                VisibleExpr = GetOptionalAttributeValue(pageElement, "Visible"),
                                CssClass = GetOptionalAttributeValue(pageElement, "CssClass"),
                                Content = ParseInnerContent(pageContent, ext, pageNumber),
                                IsSummaryPage = GetOptionalBoolAttributeValue(pageElement, "IsSummaryPage") ?? false,
                                OnLoad = GetOptionalAttributeValue(pageElement, "OnLoad"),
                                InlineValidations = ParseInlineValidations(pageElement, ext),
                                ExternalValidations = ParseExternalValidations(pageElement, "x:Validations/x:Validation", ext),
                                WebActions = webActions,
                                WebActionsLoadingMessage = GetOptionalAttributeValue(pageElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(n => n.Name == "PageWebActions"), "LoadingMessage")
                            };


            // OnLoad is optional; when present it must pass the identifier check with the
            // Constants.MaxIdentifierLength limit, and the error carries the path to the page
            // element.
            if (page.OnLoad != null && !IdentifierValidation.IdentifierIsValid(page.OnLoad, Constants.MaxIdentifierLength))
                ErrorHandler.handleException(new ParserException("Invalid Page onLoad handler '" + page.OnLoad + "'.",
                                                                 GetPathTo(
                                                                     pageElement, null /*parentProperty*/
                                                                     )));

            // Only DataFields flagged IsGlobalProperty count here; they are grouped by Name and
            // only groups of two or more are kept, so two global DataFields both named Age on one
            // page produce an error naming Age.
            DataField dup = page.GetNextElement<DataField>().Where(df => df.IsGlobalProperty).GroupBy(df => df.Name).
                                Where(g => g.Count() > 1).Flatten().FirstOrDefault();
            if (dup != null)
                ErrorHandler.handleError("More than one DataField references the same Property '" + dup.Name +
                                         "' on the same page. A Property can only be referenced in a DataField once per page.");

            // Unlike the DataField check, every ListField counts regardless of any global flag;
            // SelectMany flattens the duplicate groups and FirstOrDefault takes a member of the
            // first one, or null when all names are unique.
            ListField dupLF = page.GetNextElement<ListField>().GroupBy(lf => lf.Name).
                                Where(g => g.Count() > 1).SelectMany(lf => lf).FirstOrDefault();
            if (dupLF != null)
                ErrorHandler.handleError("More than one ListField references the same Property '" + dupLF.Name +
                                         "' on the same page. A Property can only be referenced in a ListField once per page.");

            // Each inline validation must name a validator declared in ext.InlineValidators; an
            // unknown name is reported and continue skips the For check for it.
            foreach (InlineValidation validation in page.InlineValidations)
            {
                InlineValidator validator = ext.InlineValidators.FirstOrDefault(v => v.ValidatorName == validation.Name);
                if (validator == null)
                {
                    ErrorHandler.handleError("Unknown validator '" + validation.Name + "' referenced in Validations for a page.");
                    continue;
                }

                // The For check only applies when ForProperty is non-empty, and it is satisfied by
                // any DataField or ListField on this page with that name.
                if (!string.IsNullOrEmpty(validator.ForProperty) && !page.GetAllDataFieldOrListField().Any(f => f.Name == validator.ForProperty))
                    ErrorHandler.handleError("Validator '" + validator.ValidatorName + "' has For='" + validator.ForProperty + "' but is used on a page where the property is not used in a DataField. The For attribute must reference a property used on the same page.");
            }

            // The Visible expression must type-check as bool; for page 2 titled Contact the
            // message context reads "The visibility expression for page number 2 with title
            // 'Contact'", and without a title the title part is left out.
            if (page.VisibleExpr != null)
                ExtensionValidator.VerifyExpressionType(ExpressionType.BoolType, page.VisibleExpr, ext,
                                                        "The visibility expression for page number " +
                                                        page.PageNumber.ToString() +
                                                        (page.Title != null ? " with title '" + page.Title + "'" : ""), null);

            // Minimap validation runs last, on the fully built page including its parsed content.
            ExtensionValidator.ValidatePageMinimaps(page, ext);
            return page;
        }

        // NOTE: Observe that parentReadOnlyExpr is searched for from within not passed in. Therefore /last parent/ of the inner contet will be used.
        private InnerContent ParseInnerContent(XmlElement innerContent, SubmissionExtension ext, int pageNo, Property parentProperty = null, string parentReadOnlyExpr = null)
        {
            // A null element gives null content, which covers pages or cells without a content
            // child; the dispatch below compares Name exactly, so element names are
            // case-sensitive.
            if (innerContent == null) return null;
            if (innerContent.Name == "Grid")
                return ParseGrid(innerContent, ext, pageNo, parentProperty, parentReadOnlyExpr);
            if (innerContent.Name == "StackPanel")
                return ParseStackPanel(innerContent, ext, pageNo, parentProperty, parentReadOnlyExpr);
            if (innerContent.Name == "Table")
                return ParseTable(innerContent, ext, pageNo, parentProperty, parentReadOnlyExpr);
            // DataField, DisplayField, DisplayListField, Text and Image parsers take no page
            // number, and only some branches forward the read-only expression at all.
            if (innerContent.Name == "DataField")
                return ParseDataField(innerContent, ext, parentProperty, parentReadOnlyExpr);
            if (innerContent.Name == "DataFieldList")
                return ParseDataFieldList(innerContent, ext, pageNo, parentProperty, parentReadOnlyExpr);
            if (innerContent.Name == "DisplayField")
                return ParseDisplayField(innerContent, ext, parentProperty);
            if (innerContent.Name == "DisplayListField")
                return ParseDisplayListField(innerContent, ext, parentProperty);
            if (innerContent.Name == "Panel")
                return ParsePanel(innerContent, ext, pageNo, parentProperty, parentReadOnlyExpr);
            if (innerContent.Name == "Text")
                return ParseText(innerContent, ext, parentProperty);
            // Inline WebAction content passes false for the flag, unlike the page-level web
            // actions in ParsePage.
            if (innerContent.Name == "WebAction")
                return ParseWebAction(innerContent, parentProperty, false);
            if (innerContent.Name == "GeoPanel")
                return ParseGeoPanel(innerContent);
            if (innerContent.Name == "DocumentPanel")
                return ParseDocumentPanel(innerContent);
            if (innerContent.Name == "SignaturePanel")
                return ParseSignaturePanel(innerContent);
            if (innerContent.Name == "Minimap")
                return ParseMinimap(innerContent, ext);
            if (innerContent.Name == "MinimapImage")
                return ParseMinimapImage(innerContent);
            if (innerContent.Name == "ListField")
                return ParseListField(innerContent, ext, pageNo, parentProperty, parentReadOnlyExpr);
            if (innerContent.Name == "Layout")
                return ParseRecordLayout(innerContent, ext, pageNo, parentProperty, parentReadOnlyExpr);
            if (innerContent.Name == "Image")
                return ParseImage(innerContent, ext, parentProperty);

            // An unrecognised element name is reported through handleException, and null is
            // returned as the content.
            ErrorHandler.handleException(new ParserException(string.Format("Unknown layout element {0}.", innerContent.Name)));
            return null;
        }

        /// <summary>
        /// The grid's read-only expression is worked out once from its own element and the
        /// inherited one, and then handed to every row; rows keep XML order.
        /// </summary>
        private InnerContent ParseGrid(XmlElement innerContent, SubmissionExtension ext, int pageNo, Property parentProperty = null, string parentReadOnlyExpr = null)
        {
            Grid g = new Grid();
            string readOnlyExpr = GetReadOnlyValue(innerContent, ext, parentProperty, parentReadOnlyExpr);
            ForeachElementInXPath(innerContent, "x:Row",
            (rowElement) =>
                {
                    Row r = ParseRow(rowElement, ext, pageNo, parentProperty, readOnlyExpr);
                    g.Rows.Add(r);
                });
            string cssClass = GetOptionalAttributeValue(innerContent, "CssClass");
            g.CssClass = cssClass;
            g.ParentProperty = parentProperty;
            return g;
        }

        /// <summary>
        /// Each child element becomes its own row holding a single cell, so a stack panel is built
        /// as a one-column Grid: three children give three rows of one cell each. Cells and rows
        /// here get GUID names but no visibility action.
        /// </summary>
        private InnerContent ParseStackPanel(XmlElement innerContent, SubmissionExtension ext, int pageNo, Property parentProperty = null, string parentReadOnlyExpr = null)
        {
            Grid g = new Grid();
            IEnumerable<XmlElement> nodes = innerContent.ChildNodes.OfType<XmlElement>();
            string readOnlyExpr = GetReadOnlyValue(innerContent, ext, parentProperty, parentReadOnlyExpr);

            foreach (XmlElement innerElement in nodes)
            {
                Guid cellName = Guid.NewGuid();
                Cell c = new Cell
                             {
                                 Content = ParseInnerContent(innerElement, ext, pageNo, parentProperty, readOnlyExpr),
                                 Name = cellName.ToString(),
                                 ParentProperty = parentProperty
                             };

                Row r = new Row();
                r.Cells.Add(c);
                r.Name = Guid.NewGuid().ToString();
                r.ParentProperty = parentProperty;
                g.Rows.Add(r);
            }
            string cssClass = GetOptionalAttributeValue(innerContent, "CssClass");
            g.CssClass = cssClass;
            g.ParentProperty = parentProperty;
            return g;
        }

        /// <summary>
        /// Builds a Grid from the DataField children, laid out vertically (one cell per row) or
        /// horizontally (all cells in one row) according to the Orientation attribute.
        /// </summary>
        private InnerContent ParseDataFieldList(XmlElement innerContent, SubmissionExtension ext, int pageNo, Property parentProperty = null, string parentReadOnlyExpr = null)
        {
            Grid g = new Grid();
            string orientation = GetOptionalAttributeValue(innerContent, "Orientation");
            string cssClassRow = GetOptionalAttributeValue(innerContent, "CssClassRow");
            string cssClassCell = GetOptionalAttributeValue(innerContent, "CssClassCell");
            string cssClassGrid = GetOptionalAttributeValue(innerContent, "CssClassGrid");
            string readOnlyExpr = GetReadOnlyValue(innerContent, ext, parentProperty, parentReadOnlyExpr);
            Row r = new Row();
            Guid rowName = Guid.NewGuid();
            r.CssClass = cssClassRow;
            r.Name = rowName.ToString();
            // The row's visibility action comes from the list element's own Visible attribute,
            // keyed by this row's GUID name.
            r.SetVisibleAction = CreateSetVisibleActionFromVisibleAttribute(rowName.ToString(), innerContent, ext, parentProperty);
            r.ParentProperty = parentProperty;

            // HasChildNodes is also true for text or comment children; in that case the first row
            // is still added, but only DataField children become cells. With no children at all
            // the grid has no rows.
            if (innerContent.HasChildNodes)
            {
                g.Rows.Add(r);
                ForeachElementInXPath(innerContent, "x:DataField",
                (dataFieldElement) =>
                {
                    var cellName = Guid.NewGuid();
                    // Every cell's visibility action is also built from the list element, not from
                    // the DataField element, so all rows and cells share the list's Visible
                    // attribute under their own GUID names.
                    Cell c = new Cell
                                {
                                    Content = ParseInnerContent(dataFieldElement, ext, pageNo, parentProperty, readOnlyExpr),
                                    Name = cellName.ToString(),
                                    SetVisibleAction = CreateSetVisibleActionFromVisibleAttribute(cellName.ToString(), innerContent, ext, parentProperty),
                                    CssClass = cssClassCell,
                                    ParentProperty = parentProperty
                                };
                    r.Cells.Add(c);

                    // If horizontal orientation then we will not create a new row
                    if (orientation == null || orientation?.ToLower() == "vertical")
                    {
                        // With Orientation missing or equal to vertical in any letter case, a new
                        // row is started after each cell, so the last row added stays empty: two
                        // DataFields give rows [A], [B] and []. Any other value keeps every cell
                        // in the single first row.
                        r = new Row();
                        rowName = Guid.NewGuid();
                        r.CssClass = cssClassRow;
                        r.Name = rowName.ToString();
                        r.SetVisibleAction = CreateSetVisibleActionFromVisibleAttribute(rowName.ToString(), innerContent, ext, parentProperty);
                        r.ParentProperty = parentProperty;
                        g.Rows.Add(r);
                    }
                });
            }

            g.CssClass = cssClassGrid;
            g.ParentProperty = parentProperty;
            return g;
        }

        /// <summary>
        /// Cells are parsed before the row's GUID name is made, and the inherited read-only
        /// expression is passed to the cells unchanged because a row does not compute its own.
        /// </summary>
        private Row ParseRow(XmlElement rowElement, SubmissionExtension ext, int pageNo, Property parentProperty = null, string parentReadOnlyExpr = null)
        {
            Row r = new Row();
            ForeachElementInXPath(rowElement, "x:Cell",
            (cellElement) =>
                {
                    Cell c = ParseCell(cellElement, ext, pageNo, parentProperty, parentReadOnlyExpr);
                    r.Cells.Add(c);
                });
            string cssClass = GetOptionalAttributeValue(rowElement, "CssClass");
            Guid rowName = Guid.NewGuid();
            r.CssClass = cssClass;
            r.Name = rowName.ToString();
            r.SetVisibleAction = CreateSetVisibleActionFromVisibleAttribute(rowName.ToString(), rowElement, ext, parentProperty);
            r.ParentProperty = parentProperty;
            return r;
        }

        /// <summary>
        /// Only the cell's first child element is parsed as content; the cell's own Visible
        /// attribute and CssClass apply to the cell itself.
        /// </summary>
        private Cell ParseCell(XmlElement cellElement, SubmissionExtension ext, int pageNo, Property parentProperty = null, string parentReadOnlyExpr = null)
        {
            XmlElement innerElement = cellElement.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            var cellName = Guid.NewGuid();
            string cssClass = GetOptionalAttributeValue(cellElement, "CssClass");
            return new Cell
                       {
                           Content = ParseInnerContent(innerElement, ext, pageNo, parentProperty, parentReadOnlyExpr),
                           Name = cellName.ToString(),
                           SetVisibleAction = CreateSetVisibleActionFromVisibleAttribute(cellName.ToString(), cellElement, ext, parentProperty),
                           CssClass = cssClass,
                           ParentProperty = parentProperty
                       };
        }

        /// <summary>
        /// Head cells are optional and go through AddHeadCell, and body rows are parsed the same
        /// way as grid rows; the table passes the inherited read-only expression on without calling
        /// GetReadOnlyValue.
        /// </summary>
        private InnerContent ParseTable(XmlElement innerContent, SubmissionExtension ext, int pageNo, Property parentProperty = null, string parentReadOnlyExpr = null)
        {
            Table table = new Table();
            XmlElement headElement = innerContent.SelectSingleElement("x:Head", NSMgr);

            if (headElement != null)
            {
                ForeachElementInXPath(headElement, "x:Cell",
                (cellElement) =>
                {
                    Cell c = ParseCell(cellElement, ext, pageNo, parentProperty, parentReadOnlyExpr);
                    table.AddHeadCell(c);
                });
            }

            ForeachElementInXPath(innerContent, "x:Row",
            (rowElement) =>
                {
                    Row r = ParseRow(rowElement, ext, pageNo, parentProperty, parentReadOnlyExpr);
                    table.Rows.Add(r);
                });
            string cssClass = GetOptionalAttributeValue(innerContent, "CssClass");
            table.CssClass = cssClass;
            table.ParentProperty = parentProperty;
            return table;
        }

        /// <summary>
        /// The panel's content is its first child element that is not Navigation, parsed with the
        /// read-only expression computed for the panel; a Navigation child, if present, is parsed
        /// separately below.
        /// </summary>
        private Panel ParsePanel(XmlElement panelElement, SubmissionExtension ext, int pageNo, Property parentProperty = null, string parentReadOnlyExpr = null)
        {
            Guid panelName = Guid.NewGuid();
            string title = GetOptionalAttributeValue(panelElement, "Title");
            string cssClass = GetOptionalAttributeValue(panelElement, "CssClass");
            XmlElement innerElement = panelElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(xmlElement => xmlElement.Name != "Navigation");
            string readOnlyExpr = GetReadOnlyValue(panelElement, ext, parentProperty, parentReadOnlyExpr);
            InnerContent content = ParseInnerContent(innerElement, ext, pageNo, parentProperty, readOnlyExpr);

            return new Panel
                       {
                           Title = title,
                           Content = content,
                           Name = panelName.ToString(),
                           SetVisibleAction = CreateSetVisibleActionFromVisibleAttribute(panelName.ToString(), panelElement, ext, parentProperty),
                           Navigation = ParseNavigation(panelElement.SelectSingleElement("x:Navigation", NSMgr)),
                           CssClass = cssClass,
                           ParentProperty = parentProperty
                       };
        }

        /// <summary>
        /// Returns null when the panel has no Navigation element; otherwise Page is required and
        /// Title is optional.
        /// </summary>
        private Navigation ParseNavigation(XmlElement navigatonElement)
        {
            if (navigatonElement != null)
            {
                return new Navigation
                    {
                        Page = GetRequiredAttributeValue(navigatonElement, "Page"),
                        Title = GetOptionalAttributeValue(navigatonElement, "Title"),
                    };
            }
            return null;
        }

        /// <summary>
        /// Content takes InnerText, so any child markup is flattened to its text.
        /// </summary>
        private Text ParseText(XmlElement textElement, SubmissionExtension ext, Property parentProperty = null)
        {
            string text = textElement.InnerText;
            string cssClass = GetOptionalAttributeValue(textElement, "CssClass");
            string id = GetOptionalAttributeValue(textElement, "Id");
            Guid textName = Guid.NewGuid();

            // Text ids must be unique across the whole extension, not just the page, because
            // ext.UsedTextIds is shared by every page; a repeated id is reported and then added to
            // the set again.
            if (id != null)
            {
                if (ext.UsedTextIds.Contains(id))
                    ErrorHandler.handleError("Two text-elements have the same Id '" + id + "'");
                ext.UsedTextIds.Add(id);
            }

            return new Text
            {
                Content = text,
                CssClass = cssClass,
                Id = id,
                Name = textName.ToString(),
                SetVisibleAction = CreateSetVisibleActionFromVisibleAttribute(textName.ToString(), textElement, ext, parentProperty),
                ParentProperty = parentProperty
            };
        }

        /// <summary>
        /// Only the combination of an HTTP GET request with the File format is rejected, and unlike
        /// the other checks here it throws a ParserException directly instead of going through
        /// ErrorHandler.
        /// </summary>
        private void CheckFormat(HttpMethodType method, FormatType format, string context)
        {
            if (method == HttpMethodType.Get && format == FormatType.File)
                throw new ParserException("Format type may not be '" + format +
                                          "' for http request method '" + method +
                                          "' for " + context);
        }

        #endregion
    }
}
