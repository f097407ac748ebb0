/*
 * Models a layout grid of rows of cells, where each cell may hold nested content, and passes every
 * layout pass through the cells to that content. During the layout walk it also widens ColumnCount
 * to the largest row. It pushes row and cell visibility expressions onto the context stack around
 * the nested walk and pops them afterwards, so sibling elements do not inherit them. Code
 * generation passes ColumnCount to each row, so that value reflects the widest row only after
 * CalculateLayoutInformation has run. Null rows, null cell lists and empty cells are skipped in
 * every pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Utility.StringExtensions;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    public class Grid : InnerContent
    {
        public List<Row> Rows { get; set; }
        public int ColumnCount { get; set; }

        public Grid()
        {
            Rows = new List<Row>();
        }
        public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
        {
            if (this.Rows == null)
                return;

            foreach (var row in this.Rows)
            {
                if (row == null || row.Cells == null)
                    continue;

                foreach (var cell in row.Cells)
                {
                    // The grid adds no page mapping of its own; only the content inside cells
                    // does, with the same page and parent property.
                    if (cell.Content != null)
                        cell.Content.CalculatePropertyName2PageMapping(mapping, pageNo, parentProperty);
                }
            }
        }

        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            // With no rows the grid is emitted as a bare constructor call, which also leaves out
            // CssClass and IsInRecord.
            if (this.Rows == null)
                return "new Grid()";

            // bool.ToString gives "True" or "False", so ToLower turns them into valid C# literals.
            // Rows are indented two levels deeper and separated by a comma and CRLF.
            return
$@"new Grid 
{BuildIndent(indent)}{{{(this.CssClass == null ? "" : $@"
{BuildIndent(indent)}  CssClass = {EscapeForCSharpString(this.CssClass)},")}
{BuildIndent(indent)}  IsInRecord = {this.IsInRecord.ToString().ToLower()},
{BuildIndent(indent)}  Rows = new List<Row>
{BuildIndent(indent)}  {{
{this.Rows.Select(r => BuildIndent(indent + 2) + r.BuildLayoutConstructor(indent + 2, this.ColumnCount, layout, ext)).Join(",\r\n")}
{BuildIndent(indent)}  }}
{BuildIndent(indent)}}}";
        }

        public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
            if (this.Rows == null)
                return;

            foreach (var row in this.Rows)
            {
                if (row == null || row.Cells == null)
                    continue;

                // Expressions are pushed before the nested walk and popped after it in reverse
                // order. While a cell's content is walked, the stack holds the cell's expression
                // above the row's, which sits above any from enclosing grids.
                if (row.SetVisibleAction != null)
                    context.ContainingVisibilityExpressions.Push(row.SetVisibleAction.Expr);

                // ColumnCount only ever grows here. For example, rows of 2, 4 and 3 cells leave it
                // at 4, and a larger preset value is kept.
                if (row.Cells.Count > ColumnCount)
                    ColumnCount = row.Cells.Count;

                foreach (var cell in row.Cells)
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

                if (row.SetVisibleAction != null)
                    context.ContainingVisibilityExpressions.Pop();
            }
        }

        public override object GetFirstElement<TType>() 
        {
            // Checks for an exact type match on the grid first, then searches cells depth-first in
            // row order and returns the first non-null result.
            if (typeof(TType) == this.GetType())
                return this;

            if (this.Rows == null)
                return null;

            foreach (var row in this.Rows)
            {
                if (row == null || row.Cells == null)
                    continue;

                foreach (var cell in row.Cells)
                {
                    if (cell.Content != null)
                    {
                        var res = cell.Content.GetFirstElement<TType>();
                        if (res != null)
                            return res;
                    }
                }
            }

            return null;
        }
        public override IEnumerable<TType> GetNextElement<TType>()
        {
            if (typeof(TType) == this.GetType())
                yield return this as TType;

            if (this.Rows != null)
            {
                foreach (var row in this.Rows)
                {
                    if (row == null || row.Cells == null)
                        continue;

                    foreach (var cell in row.Cells)
                    {
                        // When Cell is requested, every cell is yielded and its content is not
                        // searched. Otherwise only the content is searched, and rows are never
                        // yielded.
                        if (typeof(Cell) == typeof(TType))
                            yield return cell as TType;
                        else if (cell.Content != null)
                        {
                            foreach (var next in cell.Content.GetNextElement<TType>())
                                yield return next;
                        }
                    }
                }
            }
        }

        public override IEnumerable<TType> GetNextElementWithInheritance<TType>()
        {
            if (this is TType)
                yield return this as TType;

            if (this.Rows != null)
            {
                foreach (var row in this.Rows)
                {
                    // Unlike GetNextElement, this also yields rows and cells, and it matches any
                    // type they derive from or implement. A null row is never yielded because the
                    // is test fails on null.
                    if (row is TType)
                        yield return row as TType;

                    if (row == null || row.Cells == null)
                        continue;

                    foreach (var cell in row.Cells)
                    {
                        if (cell is TType)
                            yield return cell as TType;

                        if (cell != null && cell.Content != null)
                        {
                            foreach (var next in cell.Content.GetNextElementWithInheritance<TType>())
                                yield return next;
                        }
                    }
                }
            }
        }
    }
}
