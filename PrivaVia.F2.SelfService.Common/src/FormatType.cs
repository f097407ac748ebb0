/*
 * Payload formats; ExternalValidator defaults to MultipartFormData, which is also the zero value.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public enum FormatType
    {
        MultipartFormData,
        FormUrlEncoded,
        JSON,
        XML,
        File,
        Plain
    }
}
