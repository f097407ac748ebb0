namespace PrivaVia.Product.F2.Common.ActivityStream
{
    /// <summary>
    /// Represents main DTO to be send/received by ActivityStream controller methods
    /// </summary>
    public class ActivityStreamDTO
    {
        /// <summary>
        /// Gets or sets correlationId.
        /// </summary>
        public string CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets origin.
        /// </summary>
        public string Origin { get; set; }

        /// <summary>
        /// Gets or sets array of son DTOs to be shown to the user
        /// </summary>
        public ActivityStreamItemDTO[] Items { get; set; }
    }
}
