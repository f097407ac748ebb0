namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// This is the result of an export operation. It should be used in EnumTypeAdministration
    /// </summary>
    public class EnumTypeExportResult
    {
        /// <summary>
        /// Raw export bytes. This class states no format or encoding for them.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
