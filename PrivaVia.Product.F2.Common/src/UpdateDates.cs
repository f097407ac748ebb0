/*
 * Last-modified times for employees and enum items; unset struct fields hold DateTime.MinValue.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
    public struct UpdateDates
    {
        public DateTime EmployeesModified;
        public DateTime EnumTypeItemsModified;
    }
}
