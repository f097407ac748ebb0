/*
 * Assignment choice: Link, Copy or Ask. Only Link and Copy carry a Description key for the
 * EnumLocalizer converter.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    [System.ComponentModel.TypeConverter(typeof(EnumLocalizer))]
    public enum AssignAsEnum
    {
        [System.ComponentModel.Description("AssignedAsEnum#Link")]
        Link,
        [System.ComponentModel.Description("AssignedAsEnum#Copy")]
        Copy,

        Ask
    }
}
