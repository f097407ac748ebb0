/*
 * Defines a button whose label comes either from Text alone or from UnfiredText and FiredText, all
 * read from XML attributes. It validates the button on top of the base validation context checks.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;


namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class DualOrSingleStateButtonDefinition : ValidationContextDefinition
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Text { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string UnfiredText { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string FiredText { get; set; }

        public override void Check(CheckArgs args)
        {
            base.Check(args);
            // Only the case with all three labels is rejected; Text together with just one of the
            // other two passes this check.
            if (Text != null && UnfiredText != null && FiredText != null)
            {
                args.Errors.Add(new CheckError($"Text attribute on a button is not allowed when it also has both UnfiredText and FiredText.\r\nText='{Text}'\r\nUnfiredText='{UnfiredText}'\r\nFiredText='{FiredText}'"));
            }

            // Each label is localization-checked separately, with a suffix naming its attribute,
            // and null labels are passed on as well.
            args.CheckLocalization(Text, $" in 'Text'");
            args.CheckLocalization(UnfiredText, $" in 'UnfiredText'");
            args.CheckLocalization(FiredText, $" in 'FiredText'");
        }
    }





}
