/*
 * Describes one guide variable by name, type and title, all kept as plain strings.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields.GuideVars
{
    public class GuideVarReference
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Title { get; set; }
    }
}
