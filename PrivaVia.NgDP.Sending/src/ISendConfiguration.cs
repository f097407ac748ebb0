/*
 * Settings each request builder reads: host, payload logging, certificate thumbprint, API key.
 */
namespace PrivaVia.NgDP.Sending
{
	public interface ISendConfiguration
	{
		string HostUrl { get; }
		
		bool LogAllPayloads { get; }
		
		string CertificateThumbprint { get; }
		
		string APIKey { get; }
	}
}
