/*
 * Adds a Text attribute to a validation context for a button; Check runs the base validation first
 * and then checks Text for localization.
 */
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SingleStateButtonDefinition : ValidationContextDefinition
    {
        [XmlAttribute]
        public string Text { get; set; }

        public override void Check(CheckArgs args)
        {
            base.Check(args);

            args.CheckLocalization(Text, " in button Text");
        }
    }
}
