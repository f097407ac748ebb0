using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Party.PartyPicture
{
    /// <summary>
    /// Bounds for uploaded party pictures: smaller ones are refused, larger ones are scaled down
    /// before they are stored. The defaults are the smallest and largest of the supported sizes
    /// (PartyAppSettings.SupportedPartyPictureSizes).
    /// </summary>
    public static class PartyPictureSize
    {
        public static readonly AppSetting<int> SmallestAllowedSize = new AppSetting<int>("PartyPicture.SmallestAllowedSize", 32);
        public static readonly AppSetting<int> MaxSize = new AppSetting<int>("PartyPicture.MaxSize", 288);
    }
}
