using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    /// <summary>
    /// This class represents the arguemnts of GetF2UserSettings
    /// </summary>
    public class GetF2UserSettingsArgs
    {
        /// <summary>
        /// The docid of the external user whose F2 settings we want. If null, we would retrieve the F2 user settings of the current user.
        /// </summary>
        public int? UserDocId { get; set; }


    }
}
