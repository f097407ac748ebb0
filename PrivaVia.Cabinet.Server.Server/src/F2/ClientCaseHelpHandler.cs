/*
 * Decides whether a new dossier starts with case help: an ignore flag, a private dossier or an
 * unset CaseHelp setting gives false, and otherwise the setting's value for new dossiers is
 * returned.
 */
using PrivaVia.Cabinet.Server.Server.CaseHelpAdm;
using PrivaVia.Cabinet.Server.Server.Dossier;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class ClientCaseHelpHandler
    {
        public bool CaseHelpEnabledForNewDossier(
            bool isPrivate,
            bool ignoreCaseHelp)
        {
            if (ignoreCaseHelp | isPrivate)
                return false;

            if (DossierAppSettings.CaseHelp.Value == null)
                return false;

            return DossierAppSettings.CaseHelp.Value.General_NewDossiersHaveCaseHelpEnabled;
        }
    }
}
