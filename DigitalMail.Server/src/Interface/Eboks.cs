/*
 * Enums that fix the values used in XML dispatch data, and a DispatchType contract for types that
 * render themselves as a string.
 */
using System.Net.Security;
using System.Xml;
using System.Xml.Serialization;

namespace DigitalMail.Server.Interface
{
    /// <summary>
    /// XmlEnum gives each member its namespace-qualified text when serialized, and IncludeInSchema
    /// false keeps the type out of generated schemas.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:dkal:1.0.0", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        [System.Xml.Serialization.XmlEnumAttribute("urn:oio:adir:dagpenge:2009.07.01:CPRnummerIdentifikator")]
        CPRnummerIdentifikator,
        [System.Xml.Serialization.XmlEnumAttribute("urn:oio:adir:dagpenge:2009.07.01:CVRnummerIdentifikator")]
        CVRnummerIdentifikator,
    }
    public enum ItemChoiceType1
    {
        MeddelelseIdentifikator,
        MeddelelseURLreference
    }
    public enum ItemsChoiceType
    {
        BilagIdentifikator,
        MIMEcontentIdentifikator,
        VedhaeftningIndholdData,
        VedhaeftningIndholdIdentifikator,
        VedhaeftningIndholdURLreference,
    }
    /// <summary>
    /// With no XmlEnum attribute, XmlSerializer writes these members by their exact names, so
    /// renaming or recasing one changes the XML text.
    /// </summary>
    public enum AfsendelseTilstandNavnType
    {
        afventer,
        fremsendt,
        planlagt,
    }
    public enum MeddelelseSvarTypeNavnType
    {
        angivet,
        ikkeMuligt,
        standard
    }

    public enum MeddelelseTypeNavnType
    {
        meddelelse,
        serviceBesked
    }

    public interface DispatchType
    {
        public string Serialize();
    }
}
