/*
 * Adapts one Limilabs MimeData part of a LimilabsMail to ICMAttachment. File and display names are
 * built from the part's FileName and SafeFileName, falling back to a generated name. TNEF parts
 * get ".eml" added to their file name and are saved through MailFactory as a whole message. A part
 * counts as inline when its content id is referenced from the parent mail's HTML and it is an
 * image.
 */
namespace PrivaVia.CMail.LimilabsProvider
{
    using Limilabs.Mail;
    using Limilabs.Mail.Headers;
    using Limilabs.Mail.MIME;
    using StringUtility;
    using System;
    using System.IO;

    internal class LimilabsAttachment : ICMAttachment, IDisposable
    {
        public MimeData MimeData { get; private set; }
        public LimilabsMail Mail { get; private set; }

        
        public LimilabsAttachment(MimeData mimeData, LimilabsMail mail)
        {
            this.MimeData = mimeData;
            this.Mail = mail;
        }

        public string FileName
        {
            get
            {
                string r;
                // When no file name is declared and the safe name ends in ".dat", the extension is
                // swapped for the MIME subtype. For example, "part1.dat" with image/png becomes
                // "part1.png".
                if (this.MimeData.FileName == null && Path.GetExtension(this.MimeData.SafeFileName) == ".dat")
                    r = Path.GetFileNameWithoutExtension(this.MimeData.SafeFileName) + "." + this.MimeData.ContentType.MimeSubtype;
                else if (string.IsNullOrEmpty(this.MimeData.FileName))
                    r = this.MimeData.SafeFileName;
                else
                    r = this.MimeData.FileName;

                // TNEF parts get ".eml" added to match SaveAsFile, which writes them as a mail, so
                // "winmail.dat" becomes "winmail.dat.eml".
                if (this.MimeData.ContentType == Limilabs.Mail.Headers.ContentType.ApplicationMsTnef || this.MimeData.ContentType == Limilabs.Mail.Headers.ContentType.ApplicationVndMsTnef)
                    r = r + ".eml";

                return r;
            }
        }


        private string _displayName = null;
        public string DisplayName => GetDisplayName();
        private string GetDisplayName()
        {
            // SafeFileName is preferred and the sanitized FileName is the fallback; the extension
            // is removed either way.
            string r = Path.GetFileNameWithoutExtension(!string.IsNullOrEmpty(this.MimeData.SafeFileName) ? this.MimeData.SafeFileName : StringUtility.Utility.SanitizeFilename(this.MimeData.FileName));
            if (string.IsNullOrWhiteSpace(r)) return this.GetEmptyName();
            return r;
        }

        private string GetEmptyName()
        {
            // The generated name is cached in _displayName, so repeated DisplayName calls on one
            // nameless attachment return the same value.
            if (this._displayName == null)
            {
                // Multiplies (byte + 1) over every GUID byte, subtracts the current tick count and
                // formats the result as hex after "att_".
                long v = 1;
                foreach (var b in Guid.NewGuid().ToByteArray())
                {
                    v *= b + 1;
                }
                this._displayName = string.Format("att_{0:x}", v - DateTime.Now.Ticks);
            }
            return this._displayName;
        }

        public void SaveAsFile(string filePath)
        {
            if (this.MimeData.ContentType == Limilabs.Mail.Headers.ContentType.ApplicationMsTnef || this.MimeData.ContentType == Limilabs.Mail.Headers.ContentType.ApplicationVndMsTnef)
            {
                // A TNEF part is turned into an IMail and saved as that mail, not as raw part
                // data.
                IMail tmpMail = new MailFactory().CreateMail(this.MimeData);
                tmpMail.Save(filePath);
            }
            else
                this.MimeData.Save(filePath);
        }
        public string ContentId
        {
            get
            {
                return this.MimeData.ContentId;
            }
        }

        public void Dispose()
        {
        }

        public bool IsInline
        {
            get
            {
                // Every condition has to hold. For example, a ContentId of "img1" needs "cid:img1"
                // in the parent HTML, and CMailAttachment.IsImage must also accept the part.
                return this.Mail != null && this.Mail.Mail != null && !string.IsNullOrEmpty(this.MimeData.ContentId) && !string.IsNullOrEmpty(this.Mail.Mail.Html)
                               && this.Mail.Mail.Html.Contains("cid:" + this.MimeData.ContentId) && CMailAttachment.IsImage(this);
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public string ContentType
        {
            get
            {
                return this.MimeData.ContentType.ToString();
            }
            set
            {
                // The string is parsed into the part's content type, and that changes the TNEF
                // checks in FileName and SaveAsFile.
                this.MimeData.ContentType = Limilabs.Mail.Headers.ContentType.Parse(value);
            }
        }

        ICMMail ICMAttachment.Mail => this.Mail;

        public void Load()
        {
        }
    }
}
