/*
 * Looks up a certificate in an X509 store, checks that its private key can be opened and,
 * optionally, that its chain verifies, and keeps good results in a shared CertificateCache.
 * GetCertificate first consults the cache. On a miss it opens the store read-only, takes the first
 * match and copies it, resets the store's own certificate objects, and only then inspects the
 * copy. Key problems become a MissingResourceException when private keys are required. Chain
 * failures are only logged, together with a dump of the chain built by DumpChain and DumpElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;

namespace PrivaVia.Security
{
    public static class CertificateManager
    {
        private static ILog Logger = LogManager.GetLogger(typeof(CertificateManager));
        /// <summary>
        /// Static, so one cache serves every caller in the process, and nothing here ever removes
        /// its entries.
        /// </summary>
        private static CertificateCache CertificatesCache = new CertificateCache();

        public static X509Certificate2 GetCertificateByThumbprint(
            StoreName storeName,
            StoreLocation storeLocation,
            string thumbPrint,
            bool requirePrivateKeys = true,
            bool validateCertificate = true)
        {
            return GetCertificate(storeName, storeLocation, X509FindType.FindByThumbprint, thumbPrint, requirePrivateKeys, validateCertificate);
        }

        /// <summary>
        /// Returns a copy of the first matching certificate. It throws MissingResourceException
        /// when nothing matches, or, when requirePrivateKeys is set, when the private key is
        /// missing or cannot be opened.
        /// </summary>
        public static X509Certificate2 GetCertificate(
            StoreName storeName,
            StoreLocation storeLocation,
            X509FindType findType,
            string key,
            bool requirePrivateKeys = true,
            bool validateCertificate = true)
        {
            X509Certificate2 selected = null;
            string invalidCertMessage = null;

            // Check cache first
            if (CertificatesCache.TryGet(storeName, storeLocation, findType, key, out selected))
            {
                // A hit returns at once, whatever requirePrivateKeys or validateCertificate say,
                // because only certificates without key problems were stored.
                Logger.Debug("Found cached certificate '" + GetDisplayTitle(selected) + "' with thumbprint '" + selected.Thumbprint +"'");
                return selected;
            }

            X509Store store = null;
            IEnumerable<X509Certificate2> matching = null;
            try
            {
                store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);

                if (findType == X509FindType.FindByThumbprint)
                {
                    // Only exactly 40 ASCII letters or digits pass. Otherwise no search runs,
                    // matching stays null, and the message set here ends up in the exception
                    // thrown at the end.
                    if (!Regex.IsMatch(key, "^[a-zA-Z0-9]{40}$"))
                    {
                        Logger.Debug("Certificate Thumbprint '" + key + "' contains unexpected characters (only letters and numbers allowed) or is not exactly 40 characters long.");
                        invalidCertMessage = "Certificate Thumbprint '" + key + "' contains unexpected characters or is not exactly 40 characters long.";
                    }
                    else
                    {
                        // Compares each certificate's Thumbprint case-insensitively. The query is
                        // lazy, so FirstOrDefault and the cleanup loop in finally each enumerate
                        // it again.
                        matching = store.Certificates.OfType<X509Certificate2>().Where(c => c.Thumbprint.Equals(key, StringComparison.InvariantCultureIgnoreCase));
                    }
                }
                else
                    matching = store.Certificates.Find(findType, key, false).OfType<X509Certificate2>();

                if (matching != null)
                {
                    X509Certificate2 c = matching.FirstOrDefault();
                    if (c != null)
                    {
                        // Builds a separate instance from the match, so the certificate returned
                        // is not one of the objects reset in the finally block.
                        selected = new X509Certificate2(c);
                        Logger.Debug("Found certificate '" + GetDisplayTitle(selected) + "' with thumbprint '" + selected.Thumbprint + "'");
                    }
                }
            }
            finally
            {
                // Runs even when the search throws. Reset releases the resources held by each
                // store certificate that matched.
                if (matching != null)
                    foreach (var cert in matching) cert.Reset();
                if (store != null) store.Close();
            }

            if (selected != null)
            {
                try
                {
                    // Each failed check here only sets invalidCertMessage. Whether that leads to
                    // an exception is decided after the try block, by requirePrivateKeys.
                    if (!selected.HasPrivateKey)
                    {
                        invalidCertMessage = "Certificate '" + GetDisplayTitle(selected) + "' with thumbprint '" + selected.Thumbprint + "' was found but does not include any private keys.";
                    }
                    else
                    {
                        // GetRSAPrivateKey returns null for a non-RSA key, so the ECDSA accessor
                        // is tried next. The key is opened only to show it is reachable, then
                        // disposed at once.
                        using (var key2 = selected.GetRSAPrivateKey() ?? (AsymmetricAlgorithm)selected.GetECDsaPrivateKey())
                        {
                            if (key2 == null)
                                invalidCertMessage = "Certificate '" + GetDisplayTitle(selected) + "' with thumbprint '" + selected.Thumbprint + "' was found but uses an unsupported algorithm or access was denied to the private key.";
                        }                            
                    }

                    // A failed chain verification is logged but sets no message, so the
                    // certificate is still returned and cached.
                    if (validateCertificate && !selected.Verify())
                    {
                        string? wrongCertMessage = "Certificate '" + GetDisplayTitle(selected) + "' with thumbprint '" + selected.Thumbprint + "' was found but fails X.509 chain validation.\n  *** Certificate chain ***\n  " +
                            DumpChain(selected);
                        Logger.Warn(wrongCertMessage);
                    }

                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    // Opening the private key can throw CryptographicException. That is treated as
                    // a key problem, reported as no access to the private keys.
                    Logger.Warn(ex.Message);
                    invalidCertMessage = "Certificate '" + GetDisplayTitle(selected) + "' with thumbprint '" + selected.Thumbprint + "' was found but does not allow access to its private keys.";
                }
                catch (Exception ex)
                {
                    // Any other exception is only logged and leaves invalidCertMessage unchanged,
                    // so the certificate can still be cached.
                    Logger.Warn("Certificate '" + GetDisplayTitle(selected) + "' with thumbprint '" + selected.Thumbprint + "' was found but verification failed with: " + ex.Message + ".");
                }

                // Without requirePrivateKeys a certificate with key problems is still returned but
                // not cached.
                if (requirePrivateKeys && invalidCertMessage != null)
                    throw new MissingResourceException(invalidCertMessage);

                // Cache certificate
                if (invalidCertMessage == null)
                    CertificatesCache.Add(storeName, storeLocation, findType, key, selected);
                return selected;
            }
            // Reached only when nothing was selected. A thumbprint-format message set earlier
            // takes priority over the generic not-found text.
            throw new MissingResourceException(invalidCertMessage ?? $"No matching certificates were found for KeyId='{key}' and X509FindType='{findType}'");
        }

        private static string? DumpChain(X509Certificate2 certificate) {
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck; // we will accept offline validation
            chain.Build(certificate);
            // Joins one line per chain element, from the certificate up to its root, separated by
            // a newline and two spaces of indent.
            return chain.ChainElements.OfType<X509ChainElement>().Select(c => DumpElement(c)).Aggregate((a, b) => a + "\n  " + b);
        }

        private static string DumpElement(X509ChainElement c)
        {
            // Shows the title, thumbprint, issuer, NotAfter and the certificate's own Verify
            // result. Each chain status message is then appended on its own line, indented four
            // spaces; an empty status array adds nothing.
            return $"{GetDisplayTitle(c.Certificate)} ({c.Certificate.Thumbprint})>>> Issuer: {c.Certificate.Issuer}. Valid until: {c.Certificate.NotAfter}. Is valid: {c.Certificate.Verify()}."
                + (c.ChainElementStatus.Length == 0 ? "" : ("\n    " + c.ChainElementStatus.Select(s => s.StatusInformation).Aggregate((a, b) => a + "\n    " + b)));
        }

        /// <summary>
        /// Uses the friendly name, falling back to the subject's simple name when the friendly name
        /// is null or empty.
        /// </summary>
        private static string GetDisplayTitle(this X509Certificate2 certificate) => 
                string.IsNullOrEmpty(certificate.FriendlyName) ? 
                    certificate.GetNameInfo(X509NameType.SimpleName, false) : 
                        certificate.FriendlyName;
    }
}
