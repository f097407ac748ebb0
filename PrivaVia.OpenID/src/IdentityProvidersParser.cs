/*
 * Loads the identity provider definitions from a watched XML file. Parse reads it with reader
 * settings built for IdentityProviders.xsd, rejects duplicate provider IDs, then links each
 * provider's ClientAuthentication back to its provider. A missing file yields null; any other
 * failure is logged and rethrown.
 */
using PrivaVia.FileHandling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using PrivaVia.Utility;

namespace PrivaVia.OpenID
{
    public class IdentityProvidersParser : SingleFileWatchParser<IdentityProvidersDefinition>
    {
        public IdentityProvidersParser() : base()
        {
            // The watched file is located through the IdentityProvidersPath and
            // IdentityProvidersSchemaDir app settings together with the file name
            // IdentityProviders.config.
            SetAppSettingsKeysSingleFile(AppSettingsProvider.Get("IdentityProvidersPath"), AppSettingsProvider.Get("IdentityProvidersSchemaDir"), "IdentityProviders.config", "/");
        }

        protected override IdentityProvidersDefinition Parse()
        {
            try
            {
                if (File.Exists(SourcePath))
                {
                    Logger.Debug($"Parse identity providers from '{SourcePath}'.");
                    var settings = CreateXmlReaderSettings("IdentityProviders.xsd");
                    using (var xmlReader = XmlReader.Create(SourcePath, settings))
                    {
                        var shibbolethDefinition = XmlSerializerSingleton<IdentityProvidersDefinition>.Deserialize(xmlReader);
                        ValidateDefinition(shibbolethDefinition, SourcePath);
                        // Back-references must be set before any provider is handed out, since
                        // ClientAuthentication reads its provider when choosing a method.
                        SetParentReferences(shibbolethDefinition);
                        return shibbolethDefinition;
                    }
                }
                else
                {
                    Logger.InfoFormat("No identity provider definition file at '{0}'.", SourcePath);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed parsing identity provider definition", ex);
                throw;
            }
        }

        private void ValidateDefinition(IdentityProvidersDefinition definition, string filename)
        {
            var ids = new HashSet<string>();
            foreach (var provider in definition.IdentityProviders)
            {
                // The HashSet compares exactly, so IDs differing only in case pass here even
                // though lookups ignore case; two providers without an Id also count as
                // duplicates.
                if (ids.Contains(provider.Id))
                    throw new ValidationException($"Duplicate identity provider ID '{provider.Id}' found in '{filename}'.");
                ids.Add(provider.Id);
            }
        }

        private void SetParentReferences(IdentityProvidersDefinition definition)
        {
            foreach (var idp in definition.IdentityProviders)
            {
                // A provider without a ClientAuthentication element gets an empty one, so its
                // method falls back to discovery or client_secret_basic.
                if (idp.ClientAuthentication == null)
                    idp.ClientAuthentication = new ClientAuthentication();
                idp.ClientAuthentication.IdentityProvider = idp;
            }
        }

        public class ValidationException : Exception
        {
            public ValidationException(string message) : base(message)
            {
            }
        }
    }
}
