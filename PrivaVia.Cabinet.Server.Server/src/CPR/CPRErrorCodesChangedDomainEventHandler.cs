/*
 * Handles changes to the CPRErrorCodesToBeIgnored database app setting by giving the base handler
 * the setting's name and the localized confirmation text shown to users.
 */
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.CPR;

namespace PrivaVia.Cabinet.Server.Server.CPR;

public class CPRErrorCodesChangedDomainEventHandler : DBAppSettingChangedDomainEventHandler
{
    protected override string DBAppSettingName => nameof(CPRServerAppSettings.CPRErrorCodesToBeIgnored);

    protected override string MessageForUsers => _("Changes to error codes will be enforced going forward, in order to ensure it is enforced for existing users a conversion needs to be run.\n\nAre you sure you wan't to update the DBAppSetting?");
}
