/*
 * Validates the channel and postal type chosen for a dispatch against the allowed lists in the
 * shared settings. Each check returns CanResult.Success when its list contains the value.
 * Otherwise it returns a localized failure that names the value and the setting to change. The
 * settings service is resolved from the object container on every call, so the container must be
 * set up before either check runs.
 */
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.OutputManager
{
    /// <summary>
    /// Checks the choices of a dispatch against the channels and postal types that the settings
    /// allow.
    /// </summary>
    public static class OutputManagerUtility
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// This is resolved again on every read, not cached, so each check uses the service the
        /// container holds at that moment.
        /// </summary>
        private static ISharedSettingsService SharedSettingsService => ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>();

        /// <summary>
        /// Example: if the allowed channels hold only channel A, choosing channel B fails with a
        /// message that names B and OutputManager.AllowedChannels.
        /// </summary>
        public static CanResult ValidateSelectedChannel(ChannelSelectionType channel) =>
            SharedSettingsService.OutputManager_AllowedChannels.Contains(channel)
                ? CanResult.Success
                : CanResult.Failure(_("The channel '{0}' is not allowed. See configuration setting {1}.", channel, "OutputManager.AllowedChannels"));

        /// <summary>
        /// This works like the channel check, but against the allowed postal types.
        /// </summary>
        public static CanResult ValidateSelectedPostalType(PostalType postalType) =>
            SharedSettingsService.OutputManager_AllowedPostalTypes.Contains(postalType)
                ? CanResult.Success
                : CanResult.Failure(_("The postal type '{0}' is not allowed. See configuration setting {1}.", postalType, "OutputManager.AllowedPostalTypes"));
    }
}
