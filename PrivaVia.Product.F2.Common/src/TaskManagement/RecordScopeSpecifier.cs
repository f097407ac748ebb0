/*
 * Names one record by list name and index; both are set only at construction or by subclasses.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class RecordScopeSpecifier
    {
        public string ListName { get; protected set; }
        public int Index { get; protected set; }
        public RecordScopeSpecifier(string listName, int index)
        {
            this.ListName = listName;
            this.Index = index;
        }
    }
}
