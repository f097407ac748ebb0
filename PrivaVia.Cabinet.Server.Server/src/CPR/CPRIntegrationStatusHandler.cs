/*
 * Keeps one CPR integration record in the database, holding a password, its status and when it
 * changed. Every read goes through ReadRecord, which loads all rows and throws if there is more
 * than one; the getters and SetPasswordStatus also throw when there are none. SetPassword encrypts
 * the new password, then updates the existing row or creates the first one. Passwords are UTF-8
 * encoded, encrypted with TripleDES using the fixed Key and InitializationVector, and stored as
 * Base64; DecryptPassword reverses these steps with the same key and IV.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
    public class CPRIntegrationStatusHandler : ICPRIntegrationStatusHandler
    {
        private readonly GenericHandler<CPRIntegrationStatus> Handler;

        // Placeholder key material; supply the deployment's own values.
        private byte[] Key = Encoding.ASCII.GetBytes("PLACEHOLDER-3DES-KEY-24B");
        /// <summary>
        /// TripleDES works on 8-byte blocks, so CreateEncryptor and CreateDecryptor need an IV of
        /// that length and a key of 16 or 24 bytes.
        /// </summary>
        private byte[] InitializationVector = Encoding.ASCII.GetBytes("IV-PLHDR");

        private static readonly ILog Logger = LogManager.GetLogger(typeof(CPRIntegrationStatusHandler));

        /// <summary>
        /// A localizing delegate, used to wrap the message text in GetCurrentStatus.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public CPRIntegrationStatusHandler()
        {
            Handler = new GenericHandler<CPRIntegrationStatus>(null, null, null);
        }

        public PasswordStatusType GetPasswordStatus()
        {
            return GetCurrentStatus().PasswordStatus;
        }

        public string GetPassword()
        {
            var encryptedPassword = GetCurrentStatus().Password;

            return DecryptPassword(encryptedPassword);
        }

        public DateTime GetPasswordChanged()
        {
            return GetCurrentStatus().PasswordChanged;
        }

        public void SetPassword(string password)
        {
            Logger.Debug("Setting new password for CPR integration");

            var status = new CPRIntegrationStatus
            {
                Password = EncryptPassword(password),
                PasswordStatus = PasswordStatusType.Ok,
                PasswordChanged = DateTime.Now
            };

            // The existing row's Id is copied so that Update overwrites that row. Creating a
            // second row instead would make every later ReadRecord call throw.
            var record = ReadRecord();
            if (record != null)
            {
                status.Id = record.Id;
                UpdateStatus(status);
            }
            else
            {
                Handler.Create(status);
            }
        }

        public void SetPasswordStatus(PasswordStatusType statusType)
        {
            Logger.DebugFormat("Setting password status to {0}", statusType.ToString());

            var status = GetCurrentStatus();
            // The stored record is loaded first, so its password and change time are kept and only
            // the status changes.
            status.PasswordStatus = statusType;
            UpdateStatus(status);
        }

        private CPRIntegrationStatus GetCurrentStatus()
        {
            var record = ReadRecord();
            if (record == null)
                throw new NonCriticalServerException(_("F2 configuration error: no password found for CPR integration."));

            return record;
        }

        private CPRIntegrationStatus ReadRecord()
        {
            var records = Handler.ReadAll(null);

            // Zero rows return null, which lets SetPassword create the first row. More than one
            // row is a configuration error.
            if (records.Count > 1)
                throw new NonCriticalServerException("F2 configuration error: found more than one record in CPRIntegrationStatus - expected only one.");

            return !records.Any() ? null : records[0];
        }

        private void UpdateStatus(CPRIntegrationStatus newStatus)
        {
            Handler.Update(newStatus);
        }

        private string EncryptPassword(string password)
        {
            using (var memoryStream = new MemoryStream())
            using (var tDes = TripleDES.Create())
            using (var cryptoTransform = tDes.CreateEncryptor(Key, InitializationVector))
            using (var encryptionStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
            {
                var plainText = Encoding.UTF8.GetBytes(password);
                encryptionStream.Write(plainText, 0, plainText.Length);
                // FlushFinalBlock pads and writes the last block before the memory stream is read;
                // without it that block would be missing. For example, a 5-byte UTF-8 password is
                // padded to one 8-byte block, which becomes 12 Base64 characters.
                encryptionStream.FlushFinalBlock();
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        private string DecryptPassword(string cryptedPassword)
        {
            // Text that is not valid Base64 throws a FormatException here, before any decryption.
            var inputStream = Convert.FromBase64String(cryptedPassword);

            using (var memoryStream = new MemoryStream(inputStream))
            using (var tDes = TripleDES.Create())
            using(var cryptoTransform = tDes.CreateDecryptor(Key, InitializationVector))
            using (var decryptionStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
            using (var reader = new StreamReader(decryptionStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
