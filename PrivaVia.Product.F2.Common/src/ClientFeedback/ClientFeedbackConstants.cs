/*
 * Defines the fixed file name "ClientInfo.json" shared by client feedback code.
 */
namespace PrivaVia.Product.F2.Common.ClientFeedback;

public class ClientFeedbackConstants
{
    public const string ClientInfoFileName = "ClientInfo.json";
}
