/*
 * Supplies one sender system's connection settings by reading NgDPAppSettings on every property
 * access, so changed settings apply without building a new object.
 */
using PrivaVia.ErrorHandling;
using PrivaVia.NgDP.Sending;

namespace PrivaVia.F2.NgDP.Sending;

public class SendConfiguration : ISendConfiguration
{
    public string HostUrl => NgDPAppSettings.HostUrl;

    public bool LogAllPayloads => NgDPAppSettings.LogAllPayLoadsWhenSending;

    public Guid SystemId { get; }

    /// <summary>
    /// Takes this system's entry, else the Guid.Empty fallback, with non-hex characters stripped;
    /// throws ValidationException at first read when nothing is found.
    /// </summary>
    public string CertificateThumbprint => NgDPAppSettings.GetCertificateThumbprint(SystemId)
        ?? throw new ValidationException($"{NgDPAppSettings.SystemCertificateThumbprints.AppSettingKey} has not been configured for SystemId={SystemId}");

    public string APIKey => NgDPAppSettings.GetSystemAPIKey(SystemId)
        ?? throw new ValidationException($"{NgDPAppSettings.SystemAPIKeys.AppSettingKey} has not been configured for SystemId={SystemId}");

    public SendConfiguration(Guid systemId) => SystemId = systemId;
}
