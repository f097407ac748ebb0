/*
 * Defines a button with separate labels for its unfired and fired states, read from XML
 * attributes.
 */
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;


namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class DualStateButtonDefinition : ValidationContextDefinition
    {
        /// <summary>
        /// Unlike the dual-or-single button, this type has no plain Text label, so these two labels
        /// are its only ones.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string UnfiredText { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string FiredText { get; set; }

        public override void Check(CheckArgs args)
        {
            // Base validation runs first, then each label is localization-checked with a suffix
            // naming its attribute.
            base.Check(args);
            args.CheckLocalization(UnfiredText, $" in 'UnfiredText'");
            args.CheckLocalization(FiredText, $" in 'FiredText'");
        }
    }





}
