/*
 * Validates an uploaded file against allowed file types and configurable upload rules, and chooses
 * a compression level. CheckUpload derives the size, extension and network kind and applies the
 * type checks. It then runs every UploadRule, gathering error and warning messages. Whether the
 * client is local comes from matching each comma-separated client IP against LocalPatternString.
 * That result drives both the network name given to the rules and the compression choice.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class TransferValidatorDTO
    {
        public string LocalPatternString { get; set; }

        /// <summary>
        /// A new Regex is built from LocalPatternString on every read. IsLocalNetwork reads it up
        /// to three times per IP.
        /// </summary>
        private Regex LocalPattern
        {
            get
            {
                return new Regex(LocalPatternString, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
            }
        }

        public System.Collections.Generic.List<String> ValidFileTypes { get; set; } = new System.Collections.Generic.List<String>();
        public System.Collections.Generic.List<UploadRule> UploadRules { get; set; } = new System.Collections.Generic.List<UploadRule>();
        /// <summary>
        /// Used only for remote uploads of at least 1024 bytes; otherwise the level is 0.
        /// </summary>
        public int RemoteCompressionLevel { get; set; } = 1;

        public CheckUploadResult CheckUpload(FileInfo fi, string clientIPs, int staffId, bool dossierDocumentOrApprovalDocumentUpload)
        {
            CheckUploadResult result;
            result = default(CheckUploadResult);
            result.Error = false;
            result.Warning = false;
            var errorMessages = new System.Collections.Generic.List<string>();
            var warningMessages = new System.Collections.Generic.List<string>();

            // Integer division truncates: 1536 bytes gives 1 kb, and 1023 bytes gives 0.
            var filesize = fi.Length / 1024; //size in kb
            var local = IsLocalNetwork(clientIPs);
            // This takes the raw byte length rather than kilobytes, and it evaluates
            // IsLocalNetwork a second time.
            result.CompressionLevel = GetCompressionLevel(clientIPs, fi.Length);

            string filetype = null;
            // The extension is lowercased and the dot is removed, so "Report.PDF" gives "pdf". A
            // name without an extension gives an empty string.
            filetype = Path.GetExtension(fi.Name).ToLower();
            if (filetype.StartsWith("."))
            {
                filetype = filetype.Substring(1);
            }

            string network = local ? "local" : "remote";

            // Ordinary uploads must have a type listed in ValidFileTypes. Dossier and
            // approval-document uploads ignore that list and accept only "html".
            if (!dossierDocumentOrApprovalDocumentUpload && !ValidFileTypes.Contains(filetype))
            {
                result.Error = true;
                errorMessages.Add(_("The filetype '{0}' is not supported by privaVia F2", filetype));
            }
            else if (dossierDocumentOrApprovalDocumentUpload && filetype != "html")
            {
                result.Error = true;
                errorMessages.Add(_("Only 'html' is supported for editable dossier documents and approval documents in privaVia F2", filetype));
            }

            // Every rule is checked, and each match adds its ResponseMessage to the errors or warnings.
            // A rule whose error check matches sets an error; otherwise its warning check may add a warning.
            foreach (var uploadRule in UploadRules)
            {
                var isError = uploadRule.IsError(filetype, dossierDocumentOrApprovalDocumentUpload, filesize, network, staffId);
                if (isError)
                {
                    result.Error = true;
                    errorMessages.Add(uploadRule.ResponseMessage);
                }
                else
                {
                    var isWarning = uploadRule.IsWarning(filetype, dossierDocumentOrApprovalDocumentUpload, filesize, network, staffId);
                    if (isWarning)
                    {
                        result.Warning = true;
                        warningMessages.Add(uploadRule.ResponseMessage);
                    }
                }
            }

            // The message arrays are always set, and they are empty when nothing matched.
            result.ErrorMessages = errorMessages.ToArray();
            result.WarningMessages = warningMessages.ToArray();

            return result;
        }

        private bool IsLocalNetwork(string clientIPs)
        {
            foreach (var ip in clientIPs.Split(','))
            {
                if (LocalPattern == null || LocalPattern.Match(ip).Success && LocalPattern.Match(ip).Captures[0].Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For example, a remote 2000-byte file gets RemoteCompressionLevel, while a 500-byte file
        /// or any local upload gets 0.
        /// </summary>
        private int GetCompressionLevel(string clientIPs, long filesize)
        {
            int compressionLevel = !IsLocalNetwork(clientIPs) && (filesize >= 1024)
                ? RemoteCompressionLevel
                : 0;
            return compressionLevel;
        }

        // localize
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    }
}
