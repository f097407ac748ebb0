/*
 * Reports a push outcome: an error message and counts of updated and ignored users.
 */
namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class PushDefaultUserSettingsResult
{
    public string ErrorMessage { get; set; }
    public int UpdatedUsers { get; set; }
    public int IgnoredUsers { get; set; }
}
