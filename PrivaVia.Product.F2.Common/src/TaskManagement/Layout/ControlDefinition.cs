using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// A layout element that may be hidden by a Visible expression.
    /// </summary>
    public abstract class ControlDefinition : LayoutElement
    {
        [XmlAttribute("Visible")]
        public string Visible { get; set; }

        /// <summary>
        /// The record scopes the Visible expression is checked in.
        /// </summary>
        public virtual List<string> GetVisibleValidationScope(CheckLayoutArgs args) => args.RecordScopes;

        public override void Check(CheckLayoutArgs args)
        {
            // The literals "true" and "false" need no check.
            if (!string.IsNullOrEmpty(Visible) && Visible != "true" && Visible != "false")
                args.CheckVar(new CheckVarArgs(Visible, true, "bool", $"Visible in {ElementName} ({args.ContextDescription})", GetVisibleValidationScope(args), args.Errors));
        }
    }
}
