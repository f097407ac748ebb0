/*
 * Holds the values a server sends back in a single struct: description and message text, version
 * strings, client machine log settings, ADFS login settings, beta flags and an authentication
 * server address. The constructor copies each argument into its matching public field. Because
 * Pong is a struct, assigning it copies all fields by value. A default Pong built without this
 * constructor leaves every string null and every bool false.
 */
using System;
using PrivaVia.CMail;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.BetaMode;

namespace PrivaVia.Product.F2.Common
{
    public struct Pong
    {
        public string ServerDescription;
        public string ServerMOTD;
        public string CheckMessage;
        public string ServerVersion;
        public string ServerRequiresClientVersion;
        public ClientMachineLogConfig ClientMachineLogConfig;

        public bool ADFSLoginEnabled;
        public string ADFSAuthority;
        public string ADFSResource;
        public string ADFSDesktopClientID;
        public XmlUri ADFSDesktopRedirectURI;
        public GeneralBetaFlags GeneralBetaFlags;
        public bool DisableClearingWebViewPreferencesOnStartup;
        public XmlUri AuthenticationServerAddress;

        public Pong(string serverDescription, string serverMOTD, string checkMessage, string serverVersion, string serverRequiresClientVersion
            , ClientMachineLogConfig clientMachineLogConfig, bool adfsLoginEnabled, string adfsAuthority, string adfsResource, string adfsDesktopClientID, Uri adfsDesktopRedirectURI
            , GeneralBetaFlags generalBetaFlags, bool disableClearingWebViewPreferencesOnStartup, Uri authenticationServerAddress)
        {
            ServerDescription = serverDescription;
            ServerMOTD = serverMOTD;
            CheckMessage = checkMessage;
            ServerVersion = serverVersion;
            ServerRequiresClientVersion = serverRequiresClientVersion;
            ClientMachineLogConfig = clientMachineLogConfig;
            ADFSLoginEnabled = adfsLoginEnabled;
            ADFSAuthority = adfsAuthority;
            ADFSResource = adfsResource;
            ADFSDesktopClientID = adfsDesktopClientID;
            // The constructor takes Uri arguments but stores them in XmlUri fields, so this line
            // and the last one rely on a conversion from Uri to XmlUri defined on that type.
            ADFSDesktopRedirectURI = adfsDesktopRedirectURI;
            GeneralBetaFlags = generalBetaFlags;
            DisableClearingWebViewPreferencesOnStartup = disableClearingWebViewPreferencesOnStartup;
            AuthenticationServerAddress = authenticationServerAddress;
        }
    }
}
