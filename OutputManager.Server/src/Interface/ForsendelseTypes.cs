using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace OutputManager.Server.Interface
{
    /// <summary>
    /// The recipient of a dispatch, identified by CPR or CVR number; ItemElementName names which.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    public class ForsendelseModtagerType
    {
        [System.Xml.Serialization.XmlElementAttribute("CPRnummerIdentifikator", typeof(string), Namespace = "urn:oio:adir:dagpenge:2009.07.01")]
        [System.Xml.Serialization.XmlElementAttribute("CVRnummerIdentifikator", typeof(string), Namespace = "urn:oio:adir:dagpenge:2009.07.01")]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName { get; set; }
    }

    /// <summary>
    /// An appendix; Item holds its content, an id or an URL, as ItemElementName says.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    public class BilagType
    {
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:oio:dkal:1.0.0")]
        public string BilagNavn { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:oio:dkal:1.0.0")]
        public string FilformatNavn { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("BilagIdentifikator", typeof(string), Namespace = "urn:oio:dkal:1.0.0")]
        [System.Xml.Serialization.XmlElementAttribute("VedhaeftningIndholdData", typeof(byte[]), Namespace = "urn:oio:dkal:1.0.0", DataType = "base64Binary")]
        [System.Xml.Serialization.XmlElementAttribute("VedhaeftningIndholdURLreference", typeof(string), Namespace = "urn:oio:dkal:1.0.0", DataType = "anyURI")]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType1 ItemElementName { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    public class DokumentParametreType
    {
        public string TitelTekst { get; set; }
    }

    /// <summary>
    /// KanalKode is written only once it is set; without it the service chooses the channel.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    public class KanalUafhaengigeParametreIType
    {
        private System.Nullable<KanalKodeType> kanalKodeField;

        public KanalKodeType KanalKode
        {
            get { return this.kanalKodeField ?? default; }
            set { this.kanalKodeField = value; }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KanalKodeSpecified
        {
            get { return this.kanalKodeField != null; }
            set { if (value == false) this.kanalKodeField = default; }
        }

        public string BrugerNavn { get; set; }

        public string EnhedTekst { get; set; }

        public string KonteringsGruppeTekst { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    public class PrintParametreType
    {
        public SimplexDuplexKodeType SimplexDuplexKode { get; set; }

        public FarveSHKodeType FarveSHKode { get; set; }

        public KuvertTypeKodeType KuvertTypeKode { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    public class DigitalPostParametreType
    {
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:oio:dkal:1.0.0")]
        public string MeddelelseIndholdstypeIdentifikator { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    public class PostParametreType
    {
        public PostKategoriKodeType PostKategoriKode { get; set; }
    }

    /// <summary>
    /// The service's answer to which channel a recipient can be reached on.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("KanalValgResultat", Namespace = "urn:oio:fjernprint:1.0.0", IsNullable = false)]
    public class KanalValgResultatType
    {
        public KanalValgKodeType KanalValgKode { get; set; }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(KanalValgResultatType));

        public static KanalValgResultatType Deserialize(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
                return (KanalValgResultatType)Serializer.Deserialize(XmlReader.Create(stringReader));
        }
    }

    /// <summary>
    /// One event in a dispatch's log; the type code is a StralforsEventCode number.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    public class ForsendelseHaendelseType
    {
        public string ForsendelseHaendelseTypeKode { get; set; }

        public DateTime ForsendelseHaendelseDatoTid { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("ForsendelseHaendelseSamling", Namespace = "urn:oio:fjernprint:1.0.0", IsNullable = false)]
    public class ForsendelseHaendelseSamlingType
    {
        [System.Xml.Serialization.XmlElementAttribute("ForsendelseHaendelse")]
        public List<ForsendelseHaendelseType> ForsendelseHaendelse { get; set; }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ForsendelseHaendelseSamlingType));

        public static ForsendelseHaendelseSamlingType Deserialize(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
                return (ForsendelseHaendelseSamlingType)Serializer.Deserialize(XmlReader.Create(stringReader));
        }
    }
}
