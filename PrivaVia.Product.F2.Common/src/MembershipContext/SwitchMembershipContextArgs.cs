using PrivaVia.Product.F2.Common.PersonalSettings;

namespace PrivaVia.Product.F2.Common.MembershipContext
{
    /// <summary>
    /// Contains information about the new (application) membership context
    /// </summary>
    public class SwitchMembershipContextArgs
    {
        /// <summary>
        /// The membership context the user switches to.
        /// </summary>
        public UserMembershipContext NewUserMembershipContext { get; set; }
        /// <summary>
        /// Personal settings to save as part of the switch.
        /// </summary>
        public SavePersonalSettingsForUserArgs PersonalSettingsForSave { get; set; }
    }
}
