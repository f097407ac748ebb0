/*
 * Describes a column inside a list layout, serialised as the ColumnField element. It reuses all
 * parsing and checking from DataFieldDefinition and changes only how alignment is chosen and the
 * visible-validation scope.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout.DataFieldExtensions;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields
{
    public class ColumnFieldDefinition : DataFieldDefinition
    {
        public override string ElementName => "ColumnField";

        public override SystemHorizontalAlignment GetHorizontalAlignment()
        {
            // An explicit alignment wins. Otherwise the type decides: int, decimal or double
            // columns align right, bool columns centre, and any other type, such as text, aligns
            // left.
            if(HorizontalAlignment != default)
                return TaskguideHorizontalAlignmentToSystemHorizontalAlignment(this.HorizontalAlignment);
            else if (TypeName.Equals("int", StringComparison.InvariantCultureIgnoreCase) || TypeName.Equals("decimal", StringComparison.InvariantCultureIgnoreCase) || TypeName.Equals("double", StringComparison.InvariantCultureIgnoreCase))
                return SystemHorizontalAlignment.Right;
            else if (TypeName.Equals("bool", StringComparison.InvariantCultureIgnoreCase))
                return SystemHorizontalAlignment.Center;
            else
                return SystemHorizontalAlignment.Left;
        }

        /// <summary>
        /// Always returns a new empty list.
        /// </summary>
        public override List<string> GetVisibleValidationScope(CheckLayoutArgs args) => new();
    }
}
