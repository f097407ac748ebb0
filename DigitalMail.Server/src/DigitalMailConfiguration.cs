/*
 * Binds one system id to its content type id, certificate thumbprint and dispatch prefix, each
 * read lazily from DigitalMailAppSettings on first access.
 */
namespace DigitalMail.Server;

public class DigitalMailConfiguration
  {
    private string _contentTypeId;
    private string _certificateThumbprint;
    private string _dispatchIdPrefix;

    public int SystemId { get; }

    public string ContentTypeId
    {
      get
      {
        // The ??= operator caches only non-null results, so a missing entry is looked up again on
        // every read. This read throws while ContentTypeIds is unset.
        _contentTypeId ??= DigitalMailAppSettings.GetContentTypeId(SystemId);
        return _contentTypeId;
      }
    }

    public string CertificateThumbprint
    {
      get
      {
        _certificateThumbprint ??= DigitalMailAppSettings.GetCertificateThumbprint(SystemId);
        return _certificateThumbprint;
      }
    }

    public string DispatchIdPrefix
    {
      get
      {
        _dispatchIdPrefix ??= DigitalMailAppSettings.GetDispatchIdPrefix(SystemId);
        return _dispatchIdPrefix;
      }
    }

    public DigitalMailConfiguration(int systemId) => SystemId = systemId;

  }
