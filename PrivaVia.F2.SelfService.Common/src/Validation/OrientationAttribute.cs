/*
 * Attaches an OrientationType value to a property, at most once per property, stored as the
 * constructor receives it.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;
using System;

namespace PrivaVia.F2.SelfService.Common.Validation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class OrientationAttribute : Attribute
    {
        public OrientationType Orientation { get; set; }

        public OrientationAttribute(OrientationType orientation)
        {
            Orientation = orientation;
        }
    }
}
