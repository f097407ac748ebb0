using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DigitalMail.Server.Interface
{
    /// <summary>
    /// One dispatch to e-Boks through the Danish API; Serialize gives the request body.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:dkal:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("Afsendelse", Namespace = "urn:oio:dkal:1.0.0", IsNullable = false)]
    public class Afsendelse : DispatchType
    {
        public SlutbrugerIdentitet AfsendelseModtager { get; set; }

        public MeddelelseFESDmetadata MeddelelseFESDmetadata { get; set; }

        public string MeddelelseTraadIdentifikator { get; set; }

        public string MeddelelseIndholdstypeIdentifikator { get; set; }

        public string MeddelelseTitelTekst { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] MeddelelseIndholdData { get; set; }

        public string FilformatNavn { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("Vedhaeftning", IsNullable = false)]
        public List<Vedhaeftning> VedhaeftningSamling { get; set; }

        public string Serialize()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (XmlTextWriter textWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
            {
                new XmlSerializer(typeof(Afsendelse)).Serialize(textWriter, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(memoryStream))
                    return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// The end user a dispatch goes to, by CPR or CVR number; ItemElementName names which.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:dkal:1.0.0")]
    public class SlutbrugerIdentitet
    {
        [System.Xml.Serialization.XmlElementAttribute("CPRnummerIdentifikator", typeof(string), Namespace = "urn:oio:adir:dagpenge:2009.07.01")]
        [System.Xml.Serialization.XmlElementAttribute("CVRnummerIdentifikator", typeof(string), Namespace = "urn:oio:adir:dagpenge:2009.07.01")]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:dkal:1.0.0")]
    public class MeddelelseFESDmetadata
    {
        public string FESDdokumentIdentifikator { get; set; }
    }

    /// <summary>
    /// An attachment; Items holds its content, an id or an URL, as ItemsElementName says.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:dkal:1.0.0")]
    public class Vedhaeftning
    {
        public string VedhaeftningNavn { get; set; }

        public string FilformatNavn { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("BilagIdentifikator", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MIMEcontentIdentifikator", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("VedhaeftningIndholdData", typeof(byte[]), DataType = "base64Binary")]
        [System.Xml.Serialization.XmlElementAttribute("VedhaeftningIndholdIdentifikator", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("VedhaeftningIndholdURLreference", typeof(string), DataType = "anyURI")]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName { get; set; }
    }
}
