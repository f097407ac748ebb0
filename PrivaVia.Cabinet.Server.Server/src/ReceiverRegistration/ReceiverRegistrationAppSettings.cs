/*
 * Declares one boolean application setting, keyed "ReceiverRegistration.AddDossierToUnitInbox",
 * with a default value of true.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.ReceiverRegistration
{
    internal class ReceiverRegistrationAppSettings
    {
	    public static readonly AppSetting<bool> AddDossierToUnitInbox = new AppSetting<bool>(
		    "ReceiverRegistration.AddDossierToUnitInbox",
		    true);
    }
}
