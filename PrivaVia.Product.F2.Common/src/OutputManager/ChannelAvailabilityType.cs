/*
 * Which send channels are available: both, postal only, or none.
 */
namespace PrivaVia.Product.F2.Common.OutputManager {
    public enum ChannelAvailabilityType {
        DigitalAndPostalMail,
        PostalMailOnly,
        CannotSend
    }
}
