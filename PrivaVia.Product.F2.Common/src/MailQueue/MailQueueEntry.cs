using System.Net.Mail;
using System.IO;
using PrivaVia.Utility;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.MailQueue
{
   using System;
   using System.Collections.Generic;

   /// <summary>
   /// Represents a mail queue entry.
   /// </summary>
   public class MailQueueEntry
   {
      /// <summary>
      /// Get/set a MailQueue ID.
      /// </summary>
      public int Id { get; set; }

      /// <summary>
      /// Get/set the MailServerType used when sending emails with the <see cref="IMailQueueSendingService">MailQueue sending service</see>
      /// </summary>
      public MailServerTypes MailServerType { get; set; }

      /// <summary>
      /// Get/set a string identifying the credentials used for connecting with the smtp mail server.
      /// </summary>
      public string MailBox { get; set; }

      /// <summary>
      /// Get/set the smtp mail server used for outgoing mail.
      /// </summary>
      public string Mailserver { get; set; }

      /// <summary>
      /// Get/set the contents of the mail.
      /// </summary>
      public byte[] Contents { get; set; }

      /// <summary>
      /// Get/set list of bcc receivers seperated by ';'.
      /// </summary>
      public string BccReceivers { get; set; }

      /// <summary>
      /// Get/set the e-mail MAIL FORMAT. Can be text, html or handle.
      /// </summary>
      public string MailFormat { get; set; }

      /// <summary>
      /// Reference to the DossierNodeId that this mail must be added to.
      /// </summary>
      public long DossierNodeId { get; set; }

      /// <summary>
      /// The mail belongs to this email account. This is the account of the user.
      /// </summary>
      public string SentOnBehalfOfEmailAccount { get; set; }

      /// <summary>
      /// The StaffId of the user sending the mail.
      /// </summary>
      public int? StaffId { get; set; }

      /// <summary>
      /// The OrganizationId of the user sending the mail.
      /// </summary>
      public int? OrganizationId { get; set; }

      /// <summary>
      /// This is a flag for secure sending. It is printed by Print.
      /// </summary>
      public bool SendSecure { get; set; }

      /// <summary>
      /// Get/set a the error result string.
      /// </summary>
      public string ErrorResult { get; set; }

      /// <summary>
      /// This is a retry count. It is not printed by Print.
      /// </summary>
      public int Retries { get; set; }

      /// <summary>
      /// A list of email addresses specified in the BccReceivers string.
      /// </summary>
      public List<MailAddress> BccReceiverList
      {
         get
         {
            // Null or empty input gives an empty list, never null.
            if (string.IsNullOrEmpty(BccReceivers))
               return new List<MailAddress>();

            var mailAddresses = new List<MailAddress>();
            // A new list is built on each get. A blank part, such as one from a trailing ';',
            // is skipped.
            foreach (var address in BccReceivers.Split(';'))
               if (!string.IsNullOrWhiteSpace(address))
                  mailAddresses.Add(new MailAddress(address));

            return mailAddresses;
         }
      }
      
      /// <summary>
      /// List of addresses that the mail is addressed to.
      /// </summary>
      public MailAddressCollection SmtpTo { get; set; }

      /// <summary>
      /// The address where the mail comes from.
      /// </summary>
      public MailAddress SmtpFrom { get; set; }

      /// <summary>
      /// Constructor
      /// </summary>
      public MailQueueEntry()
      {
         // -1 means that no dossier is linked yet.
         DossierNodeId = -1;
      }

      /// <summary>
      /// Get <see cref="SmtpFrom"/> as Xml.
      /// </summary>
      public string GetSmtpFromAsXml()
      {
         // A null SmtpFrom still serializes, as an element whose fields are empty.
         using (TextWriter textWriter = new StringWriter())
         {
            XmlSerializerSingleton<SerializedMailAddress>.Serialize(textWriter, new SerializedMailAddress(SmtpFrom));
            return textWriter.ToString();
         }
      }

      /// <summary>
      /// Get <see cref="SmtpTo"/> as Xml.
      /// </summary>
      public string GetSmtpToAsXml()
      {
         // A null SmtpTo gives null, which round-trips through GetSmtpToFromXml.
         if (SmtpTo == null)
            return null;

         var serializedList = new List<SerializedMailAddress>();
         foreach (var address in SmtpTo)
            serializedList.Add(new SerializedMailAddress(address));

         using (TextWriter textWriter = new StringWriter())
         {
            XmlSerializerSingleton<List<SerializedMailAddress>>.Serialize(textWriter, serializedList);
            return textWriter.ToString();
         }
      }

      /// <summary>
      /// Get <see cref="SmtpTo"/> from Xml formatted string.
      /// </summary>
      public static MailAddressCollection GetSmtpToFromXml(string xml)
      {
         // Null or empty XML gives null, matching the output of GetSmtpToAsXml for a null list.
         if (string.IsNullOrEmpty(xml))
            return null;

         using (TextReader textReader = new StringReader(xml))
         {
            var serializedList = XmlSerializerSingleton<List<SerializedMailAddress>>.Deserialize(textReader);
            var mailAdressCollection = new MailAddressCollection();
            foreach (var item in serializedList)
               mailAdressCollection.Add(item.ToMailAddress());

            return mailAdressCollection;
         }
      }

      /// <summary>
      /// Get <see cref="SmtpFrom"/> from Xml formatted string.
      /// </summary>
      public static MailAddress GetSmtpFromFromXml(string xml)
      {
         // Null or empty XML gives null. A serialized null SmtpFrom also comes back as null
         // through ToMailAddress.
         if (string.IsNullOrEmpty(xml))
            return null;

         using (TextReader textReader = new StringReader(xml))
         {
            var serializedMailAddress = XmlSerializerSingleton<SerializedMailAddress>.Deserialize(textReader);
            return serializedMailAddress.ToMailAddress();
         }
      }

      /// <summary>
      /// Print all fields and properties on the specified textWriter (for debugging purposes).
      /// </summary>
      /// <param name="textWriter">The textWriter to print to.</param>
      public void Print(TextWriter textWriter)
      {
         textWriter.WriteLine(string.Format("Id: {0}", Id));
         textWriter.WriteLine(string.Format("MailBox: {0}", MailBox));
         textWriter.WriteLine(string.Format("Mailserver: {0}", Mailserver));
         textWriter.WriteLine(string.Format("MailServerType: {0}", MailServerType));
         // This throws if Contents is null.
         textWriter.WriteLine(string.Format("ContentLength: {0}", Contents.Length));
         textWriter.WriteLine(string.Format("BccReceivers: {0}", BccReceivers));
         textWriter.WriteLine(string.Format("MailFormat: {0}", MailFormat));
         textWriter.WriteLine(string.Format("DossierNodeId: {0}", DossierNodeId));
         textWriter.WriteLine(string.Format("SentOnBehalfOfEmailAccount: {0}", SentOnBehalfOfEmailAccount));
         textWriter.WriteLine(string.Format("StaffId: {0}", StaffId));
         textWriter.WriteLine(string.Format("OrganizationId: {0}", OrganizationId));
         textWriter.WriteLine(string.Format("SendSecure: {0}", SendSecure));
         textWriter.WriteLine(string.Format("ErrorResult: {0}", ErrorResult));
         // This throws if BccReceivers holds an address that is not valid.
         textWriter.WriteLine(string.Format("BccReceiverListCount: {0}", BccReceiverList.Count));
         textWriter.WriteLine(string.Format("SmtpToCount: {0}", (SmtpTo == null ? 0 : SmtpTo.Count)));
         textWriter.WriteLine(string.Format("SmtpFrom: {0}", SmtpFrom));
      }
   }

   [Serializable]
   public class SerializedMailAddress
   {
      /// <summary>
      /// Gets the email address specified when this <see cref="T:System.Net.Mail.MailAddress"/> instance was constructed.
      /// </summary>
      ///
      /// <returns>
      /// A <see cref="T:System.String"/> that contains the e-mail address.
      /// </returns>
      public string Address { get; set; }

      /// <summary>
      /// Gets the display name composed from the <see cref="T:System.Text.Encoding"/> and the <see cref="P:System.Net.Mail.MailAddress.DisplayName"/> specified when this <see cref="T:System.Net.Mail.MailAddress"/> instance was constructed.
      /// </summary>
      ///
      /// <returns>
      /// A <see cref="T:System.String"/> that contains the display name; otherwise, if no display name is specified, <see cref="F:System.String.Empty"/>.
      /// </returns>
      public string DisplayName { get; set; }

      /// <summary>
      /// Constructor
      /// 
      /// Used in serialization.
      /// </summary>
      public SerializedMailAddress() { }

      /// <summary>
      /// Constructor
      /// 
      /// Create a serializable MailAddress out of <see cref="address"/>
      /// </summary>
      /// <param name="address">The MailAddress to be serialized.</param>
      public SerializedMailAddress(MailAddress address)
      {
         // A null address leaves both fields null, and ToMailAddress turns that back into null.
         if (address != null)
         {
            Address = address.Address;
            DisplayName = address.DisplayName;
         }
      }

      /// <summary>
      /// Convert this instance to MailAddress.
      /// </summary>
      /// <returns>this as a MailAddress</returns>
      public MailAddress ToMailAddress()
      {
         // null is returned only when both fields are null. A null Address with a DisplayName set
         // makes the MailAddress constructor throw.
         if ((Address == null) && (DisplayName == null))
            return null;

         return new MailAddress(Address, DisplayName);
      }
   }

   /// <summary>
   /// Global MailQueue settings hold in App.Config or built-in defaults
   /// </summary>
   public static class MailQueueSettings
   {
      public static MailServerTypes MailServerType
      {
         get
         {
            // The setting is read fresh from configuration on every access.
            var appSettingsVal = System.Configuration.ConfigurationManager.AppSettings["MailServerType"];

            // A missing or blank setting falls back to ExtendedSmtp. Any other value must parse,
            // or an exception is thrown.
            if (String.IsNullOrWhiteSpace(appSettingsVal))
               return MailServerTypes.ExtendedSmtp; // Set this as default 

            return MailQueueUtility.ResolveMailServerType(appSettingsVal);
         }
      }
   }
}
