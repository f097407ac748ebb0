/*
 * Names one push target user by document id and title.
 */
namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class PushDefaultUserSettingsToUser
{
    public int DocId { get; set; }

    public string DocTitle { get; set; }
}
