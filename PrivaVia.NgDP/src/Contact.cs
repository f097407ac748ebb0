/*
 * XML shapes for a contact search result, where each contact carries a mailbox subscription's
 * public registration status as plain text.
 */
using System.Xml.Serialization;

namespace PrivaVia.NgDP;

[XmlType(TypeName="contacts")]
public class Contact
{
    [XmlElement("mailboxSubscription")]
    public MailboxSubscription MailboxSubscription { get; set; }
}

public class ContactSearchResult
{

    /// <summary>
    /// The wrapping array element and each item share one name.
    /// </summary>
    [XmlArray("contacts")]
    [XmlArrayItemAttribute("contacts")]
    public Contact[] Contacts { get; set; }
}
public class MailboxSubscription
{
    [XmlElement("publicRegistrationStatus")]
    public string PublicRegistrationStatus { get; set; }
}
