namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Negative numbers are output from FlatOrgSecurityGroup()
    /// </summary>
    public enum SecurityGroup
    {
        /// <summary>
        /// Not Relevant
        /// </summary>
        DontCare = -2,
        /// <summary>
        /// Default
        /// </summary>
        Undefined = -1
    }
}
