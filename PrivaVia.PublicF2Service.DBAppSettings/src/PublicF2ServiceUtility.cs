using System.Collections.Generic;
using System.Text;

namespace PrivaVia.PublicF2Service;

/// <summary>
/// Builds the links by which the public F2 service hands out a dossier or a document to someone
/// outside F2.
/// </summary>
public static class PublicF2ServiceUtility
{
    /// <summary>
    /// The link is the service URL, then the API part (which ends in "?token="), then a token
    /// that names the node, signed (HS256) with the secret that the receiving service shares.
    /// Without a secret no link is made and null is returned.
    /// </summary>
    public static string CreateExternalLink(string serviceUrl, long nodeId, string apiUrl, string tokenSecret)
    {
        if (string.IsNullOrEmpty(tokenSecret))
            return null;

        var payload = new Dictionary<string, object> { { "nodeId", nodeId } };
        var token = Jose.JWT.Encode(payload, Encoding.UTF8.GetBytes(tokenSecret), Jose.JwsAlgorithm.HS256);
        return serviceUrl.TrimEnd('/') + "/" + apiUrl.TrimStart('/') + token;
    }
}
