/*
 * Result object carrying a single flag, UseSendAsMandatory, which is set through the constructor
 * or by the serializer.
 */
namespace PrivaVia.Product.F2.Common.NgDP
{
    public class GetSendAsMandatoryAllowedResult
    {
        public bool UseSendAsMandatory { get; set; }

        [System.Obsolete("For serialization only")]
        public GetSendAsMandatoryAllowedResult()
        {
            // Needed for serialization! Do not use...
        }

        public GetSendAsMandatoryAllowedResult(bool useSendAsMandatory)
            => UseSendAsMandatory = useSendAsMandatory;
    }
}
