namespace PrivaVia.Product.F2.Common.NgDP {
    /// <summary>
    /// When a dispatch data package is sent to NgDP Integration, it will provide a dispatch id unique to this request
    /// This enum represents the state of the dispatch external to NgDP Integration
    /// </summary>
    public enum NgDPDispatchStatus {
        /// <summary>
        /// Dispatch has been sent via HTTP to NgDP Integration (not acknowledged)
        /// </summary>
        SentToNgDPService,
        /// <summary>
        /// Dispatch could not be delivered to NgDP Integration service - likely due to communication error
        /// </summary>
        CouldNotDeliverToNgDP,
        /// <summary>
        /// Dispatch has been acknowledged and placed onto NgDP main queue
        /// </summary>
        ReceivedByNgDP,
        /// <summary>
        /// NgDP Integration service has rejected this dispatch due to e.g. wrong markup, failed schema check
        /// </summary>
        RejectedByNgDP,
        /// <summary>
        /// NgDP Integration has accepted and placed this dispatch on the NgDP Delivery queue
        /// </summary>
        AcceptedByNgDP
    }
}
