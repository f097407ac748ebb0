/*
 * Builds property names for a named minimap from fixed prefixes and suffixes.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public class MinimapUtil
    {
        public const string MinimapBlanketIdName = "blanketId";
        #region Name

        public static string BlanketIdProperty(string name)
        {
            // For name Map the four builders give Minimap_Map_Id, Image_Map, Minimap_Map_ImageUrl
            // and Minimap_Map_OpenUrl.
            return "Minimap_" + name + "_Id";
        }

        public static string ImageProperty(string name)
        {
            return "Image_" + name;
        }

        public static string ImageUrl(string name)
        {
            return "Minimap_" + name + "_ImageUrl";
        }
        public static string OpenUrl(string name)
        {
            return "Minimap_" + name + "_OpenUrl";
        }

        #endregion
    }
}
