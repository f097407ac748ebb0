namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Args for importing items into the enum types
    /// </summary>
    public class EnumTypeImportArgs : IUserConfirmationArgs
    {
        /// <summary>
        /// Confirmed stays false unless the client sets it.
        /// </summary>
        public byte[] Data {get;set;}
        public int? ParentId { get; set; }

        /// <summary>
        /// Sent alongside ParentId. Nothing here keeps the two consistent.
        /// </summary>
        public string ParentTitle { get; set; }

        /// <summary>
        /// Alternatively, the typeid could have been used to provide the type we are going import data to
        /// </summary>
        public string TypeId { get; set; }

        public bool Confirmed { get; set; }        
    }
}
