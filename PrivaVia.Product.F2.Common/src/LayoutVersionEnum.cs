namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Is used to set the layout version in configuration (kind of hack)
    /// </summary>
    public enum LayoutVersionEnum
    {
        /// <summary>
        /// Real display version in dget is 1
        /// </summary>
        V1 = 1,
        /// <summary>
        /// There isn't any dget found that has version equal to 2
        /// </summary>
        V2 = 2
    }
}
