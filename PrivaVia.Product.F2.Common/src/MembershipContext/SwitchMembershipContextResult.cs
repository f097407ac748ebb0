using PrivaVia.Product.F2.Common.PersonalSettings;

namespace PrivaVia.Product.F2.Common.MembershipContext
{
    /// <summary>
    /// Contains information about the new (application) membership context
    /// </summary>
    public class SwitchMembershipContextResult
    {
        /// <summary>
        /// Session information for the new membership context.
        /// </summary>
        public SessionApplicationInfo SessionAppInfo { get; set; }

        /// <summary>
        /// Personal settings that apply after the switch.
        /// </summary>
        public PersonalSettingsDTO PersonalSettingsDTO { get; set; }
    }
}
