/*
 * Test model with two Document properties, an int and a string, each with a display name; XML
 * serialization names its root element Model.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;
using System.Xml.Serialization;
using System.ComponentModel;

namespace PrivaVia.F2.SelfService.Common
{
    [XmlRoot("Model")]
    public class PrivaViaTestModel
    {
        [DisplayName("Foto 1")]
        public Document Photo1 { get; set; }
        [DisplayName("Foto 2")]
        public Document Photo2 { get; set; }

        [DisplayName("Antal medarbejdere")]
        public int AntalMedarbejder { get; set; }

        [DisplayName("Direktør")]
        public string Direktor { get; set; }
    }
}
