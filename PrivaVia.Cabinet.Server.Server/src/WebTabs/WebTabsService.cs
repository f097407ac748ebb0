/*
 * Serves the web tab configuration, and only when WebTabs is licensed. Without a license,
 * GetInitialWebTabs returns an empty DTO and GetWebTabs throws AccessDeniedException. When
 * licensed, both parse the file again with a new WebTabsParser and fall back to an empty DTO when
 * parsing yields null.
 */
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Product.F2.Common.WebTabs;

namespace PrivaVia.Cabinet.Server.Server.WebTabs;

public sealed class WebTabsService
{
    /// <summary>
    /// Localizes the message text used in the access denied exception.
    /// </summary>
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    
    private ILicenseService LicenseService => ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>();

    public WebTabsDTO GetInitialWebTabs()
    {
        if (!LicenseService.LicenseInformation.WebTabsLicensed) return new WebTabsDTO();

        return GetWebTabsInternal();
    }

    public WebTabsDTO GetWebTabs()
    {
        if (!LicenseService.LicenseInformation.WebTabsLicensed) throw new AccessDeniedException(_("No license for WebTabs"));

        return GetWebTabsInternal();
    }

    private WebTabsDTO GetWebTabsInternal()
    {
        var webTabsConfig = new WebTabsParser().GetResult();
        return webTabsConfig?.ToDTO() ?? new WebTabsDTO();
    }
}
