/*
 * Installs a fixed test certificate in the local machine's personal store for the lifetime of the
 * object. It also copies the certificate's private key into a persisted machine key container, so
 * code that finds the certificate there can use its key. The constructor imports the key before
 * adding the certificate. Dispose reverses that: it removes the certificate, turns persistence off
 * so disposing the provider deletes the container, then releases the store, the provider and the
 * certificate.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PrivaVia.Tests.Web
{
    /// <summary>
    /// A fixed self-signed test certificate and its key, put in the machine's personal store (where the
    /// client certificates that the senders send are looked up by thumbprint) until disposed.
    /// </summary>
    internal sealed class MachineCertificate : IDisposable
    {
        /// <summary>The certificate with its RSA key (PKCS#12, no password).</summary>
        private const string Pkcs12 =
            "MIIGHQIBAzCCBecGCSqGSIb3DQEHAaCCBdgEggXUMIIF0DCCAs8GCSqGSIb3DQEHBqCCAsAwggK8AgEAMIICtQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMw" +
            "DgQIY7Jrj/G70/ICAggAgIICiGz5ZixZIysRuibvzia8vepRH4o0smuAxNyAA4FYFd4WjNZ5R22XMmieqf7OX0RP0ZyHJupaBKnxWp/KZ16Juok0BzKjnUAx" +
            "HRADh4yHeOAM2YFrYny4A53foFYNM5HLE5u3aGPI32Im/m+NkUXhNHYeQ6Uu1CUmooT4RuudgvTC+G6kdUqDjq/dTRGK/K50BI05CL6aFaoVIwFYJ7FX7PC+" +
            "hxy143c3lLjmOzEzdA8nlTFW4CZlLvam/iVZTFitMtQGlI7/we+j2Df1gWwk7BwcnWq+RZlgJ+2swkT0F6D66RBH4DsQVT3+VSQhYeIX7bquUHlQgg9qPsH2" +
            "Mlf5Rq1C/ZH3+gUSkY77fiaolH7zedL2QtLjzwKeBn2fjB2cizsNmtav4Jn0ykVRDRzP3VlZwCCTaUZzCIfat/CZRS7pnVxZm+TTXcHvnE8o/TH5dF4hlZo4" +
            "vC7f3Alxtwy8jVkdgiIeb91Lp/c4VPx4imDEuW+exK4EsdJ113RhwY3jCsWtHau5hhsIXiNhdHy4j3oDYhcXdfk5Zj14odY8266VotAGDgSLieN2/bzZ9JmI" +
            "LBqpvGS6gFD0LfgGgRmlKtLxqKfAr2+Pz8ge5qm4DSpU6IMKYyFgktuSQP0hecY8o7jY8aeBZRa+0BI2zjqMS7QSWBitmJ26tB57SSLKo7k7+mkrDjaAmmr7" +
            "dYmGkXMEu/x5wm7sSuHVwyR+/xmlSilxa91eSmnHrztKzh93e3QBruqyKffhG/STUOeMn3CvPDnBzG7Ri3xOgkPWFuGzejuIlxSHJv1cASAXPiGFWKm3JzBP" +
            "1pGzP7oKar40vZRqGfPqB+E01/0sxd+H1NSb2WbaOX248iwtpDCCAvkGCSqGSIb3DQEHAaCCAuoEggLmMIIC4jCCAt4GCyqGSIb3DQEMCgECoIICpjCCAqIw" +
            "HAYKKoZIhvcNAQwBAzAOBAgOofWpTIQYSQICCAAEggKARdhrbOsRNKKgXQwurLx/rMVQE0GUwLf6uTPXT0DF7cLujXPEphkcrUv5L4awkVhT/mFha/iYWACe" +
            "MpKTG2Qan1hLrMUiQnrK+Z6NWt6nqpZhTrE9jpcKr+KEvATlrQTlHhUFIcQaunoxM1DGQ+qgmmtHgGwmnofrRBiNhMjPBZ10PGiLQ3lsR3gT5pJVLMzoVUIY" +
            "9ETIKDL8tbplQBIzhbvzN/EOfCrvaJN+US8Wt5DIeouHE4IzEB1Bv1jYVY6VnbTAva1zngKKZquUY1QIVfaCRiiptBDaZ48Xu41zAzbvtD6YzT7rzSy3Phsz" +
            "R7qKQhiqK1zckWnFxqtt340tqzq061nmve+V5kWDJF8oB7zdKmFduqoi3EYqv6Et7Eu1cE5RKVLJnjjtWCX255mFVcUii6NNbOati64M5OmAVTgi8L6Quq/B" +
            "F8ZBokVEhSsif0jokcaszY2ONjTpwWpekSYuK67Db01lDP5iopawIeQA05SgNWqTr+t7Maut7suAT+0sYpErOPrFPBux+K8lIyl7W83FyZd5ELtgi5uAE50m" +
            "VfIFjNLk2PSL9UzxskgatgW5sWdXs6pSzcNhUiLBCMHx5LUyJHZDLzrW7w7Pg4Ew9nyOu6xpsswYvH8FNKGBgvATi+6CEzeHP01PMktPpLgqs5WOYMrC9yI7" +
            "tSzh7aBu8wKFowaT+d3s/P+yqIRSiQ+oEBZm7NuU0QR/ms2OhkBopzWHT5ddX9JKVfEt7R9kRFeKXXgka6T9c8YCNVeX/OjQHu6GcYe4CK5aGHP4lRAylHMi" +
            "RsFwDEmW4mogY7k6z2do5xzIijacjXCLgnDMC2ath6z3XpkZtErc0ZAenTElMCMGCSqGSIb3DQEJFTEWBBQPyJ7YeeY0fTANjP6P1GOKrTVFMTAtMCEwCQYF" +
            "Kw4DAhoFAAQUTT/u2lh+cxRtbGE4TcuKAiVD3ssECGv4ySpAyWsK";

        /// <summary>
        /// Exportable is required because the constructor exports the full private parameters from
        /// this certificate's key.
        /// </summary>
        public X509Certificate2 Certificate { get; } = new X509Certificate2(Convert.FromBase64String(Pkcs12), "", X509KeyStorageFlags.Exportable);

        // Mono's machine store keeps no key with a certificate: it reads it from the machine key container named by the SHA-256 of the certificate's signed part.
        private readonly RSACryptoServiceProvider key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = "F6CD7C477D7980A39109E3CB0E9A89B7711541F73D08048F329C875AACDCF93C", Flags = CspProviderFlags.UseMachineKeyStore });
        /// <summary>
        /// The store is kept open from construction to Dispose, so the same instance removes the
        /// certificate it added.
        /// </summary>
        private readonly X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

        public MachineCertificate()
        {
            // ExportParameters(true) includes the private parts, so the container holds a usable
            // private key. Setting PersistKeyInCsp afterwards keeps the container when the
            // provider is later disposed.
            key.ImportParameters(Certificate.GetRSAPrivateKey().ExportParameters(true));
            key.PersistKeyInCsp = true;
            store.Open(OpenFlags.ReadWrite);
            // The certificate is added only after its key is in place, so anything that finds it
            // in the store can already reach the key.
            store.Add(Certificate);
        }

        public void Dispose()
        {
            // PersistKeyInCsp is cleared before key.Dispose, so disposal deletes the container and
            // neither the certificate nor the key outlives the test.
            store.Remove(Certificate);
            key.PersistKeyInCsp = false;
            store.Dispose();
            key.Dispose();
            Certificate.Dispose();
        }
    }
}
