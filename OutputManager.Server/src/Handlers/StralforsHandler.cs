/*
 * Builds XML dispatch payloads and exchanges them with a remote print service over HTTP through
 * Ramone sessions that carry a certificate interceptor. CreateStralforsDispatchPayload turns a
 * document, its appendices and a receiver into a serialized ForsendelseIType, and SendDispatch
 * posts that string to a path made from SystemId and the dispatch id. GetDispatchLog and
 * GetChannelChoice send GET requests and deserialize the XML replies. Each call opens its own
 * session, so the only shared state is the static settings. Those settings are re-read on every
 * access, and reply or payload bodies are logged at debug level only when LogAllPayloads is set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using OutputManager.Server.DataObjects;
using OutputManager.Server.Interface;
using OutputManager.Server.Utilities;
using log4net;
using Ramone;
using PrivaVia.Utility;
using PrivaVia.ErrorHandling;
using System.Net;

namespace OutputManager.Server.Handlers
{
  public class StralforsHandler
  {
    /// <summary>
    /// Expression-bodied, so each use reads the current value of the app setting rather than a copy
    /// cached at class load.
    /// </summary>
    private static string HostUrl => OutputManagerAppSettings.HostUrl;

    private static string SystemId => OutputManagerAppSettings.SystemId;

    private static string ContentTypeId => OutputManagerAppSettings.ContentTypeId;

    private static string DispatchTypeId => OutputManagerAppSettings.DispatchTypeId;

    private static bool LogAllPayloads => OutputManagerAppSettings.LogAllPayloads;

    /// <summary>
    /// Formats user-facing messages; GetChannelChoice calls it as _(format, args) to build the
    /// unknown CXR text.
    /// </summary>
    protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    protected static readonly ILog Logger = LogManager.GetLogger(typeof (StralforsHandler));

    /// <summary>
    /// Runs fun on the payload and catches only a WebException that carries an HTTP 409 response.
    /// If the 409 body's StatusKode is 1212, that response is handed back like a success. Any other
    /// 409 is rethrown with a bare throw, which keeps the original stack trace, and every other
    /// exception passes through untouched.
    /// </summary>
    private static Response<string> HandleError(
      Func<string, Response<string>> fun,
      string payload,
      ISession session,
      string dispatchId)
    {
      try
      {
        return fun(payload);
      }
      catch (WebException ex) when (ex.Response is HttpWebResponse httpWebResponse && httpWebResponse.StatusCode == HttpStatusCode.Conflict)
      {
        // Wraps the raw HttpWebResponse as a Ramone response, so the caller gets the same type it
        // gets on success and disposes it in the same way.
        Response<string> response = httpWebResponse.AsRamoneResponse<string>(session);
        XDocument xdocument = XDocument.Parse(response.Body);
        // StatusKode and FejlbeskedTekst are looked up as children of the root in this namespace.
        XNamespace xnamespace = "urn:oio:sagdok:3.0.0";
        if (xdocument.Root.Element(xnamespace + "StatusKode").Value == "1212")
        {
          StralforsHandler.Logger.Info("Message (" + dispatchId + ") has already been sent to remote print");
          StralforsHandler.Logger.Debug("Stralfors error message: " + xdocument.Root.Element(xnamespace + "FejlbeskedTekst").Value);
          return response;
        }
        throw;
      }
    }

    /// <summary>
    /// The main document is always marked "PDF". The accounting group comes from the settings, not
    /// from the caller.
    /// </summary>
    public string CreateStralforsDispatchPayload(
      string dispatchId,
      string title,
      ForsendelseModtagerType receiver,
      string senderName,
      string senderOrganizationTitle,
      byte[] mainDocumentContent,
      List<BilagType> appendices,
      PostKategoriKodeType postalType,
      ChannelSelectionType channel)
    {
      ForsendelseIType forsendelseItype = new ForsendelseIType()
      {
        AfsendelseIdentifikator = dispatchId,
        ForsendelseTypeIdentifikator = StralforsHandler.DispatchTypeId,
        ForsendelseModtager = receiver,
        FilformatNavn = "PDF",
        MeddelelseIndholdData = mainDocumentContent,
        BilagSamling = appendices,
        DokumentParametre = new DokumentParametreType()
        {
          TitelTekst = title
        },
        KanalUafhaengigeParametreI = new KanalUafhaengigeParametreIType()
        {
          BrugerNavn = senderName,
          EnhedTekst = senderOrganizationTitle,
          KonteringsGruppeTekst = OutputManagerAppSettings.Konteringsgruppe
        }
      };
      // Automatic leaves KanalKode unset and fills both the digital and the postal blocks. The
      // other two cases set KanalKode and fill only their own block, and a value not listed here
      // gets neither block.
      switch (channel)
      {
        case ChannelSelectionType.Automatic:
          StralforsHandler.AddDigitalMailParameters(forsendelseItype);
          StralforsHandler.AddPostalMailParameters(forsendelseItype, postalType);
          break;
        case ChannelSelectionType.DigitalMail:
          forsendelseItype.KanalUafhaengigeParametreI.KanalKode = KanalKodeType.DigitalPost;
          StralforsHandler.AddDigitalMailParameters(forsendelseItype);
          break;
        case ChannelSelectionType.PostalMail:
          forsendelseItype.KanalUafhaengigeParametreI.KanalKode = KanalKodeType.FysiskPost;
          StralforsHandler.AddPostalMailParameters(forsendelseItype, postalType);
          break;
      }
      return forsendelseItype.Serialize();
    }

    /// <summary>
    /// With ContentTypeId null, DigitalPostParametre is set to null, even when DigitalMail was
    /// chosen.
    /// </summary>
    private static void AddDigitalMailParameters(ForsendelseIType forsendelse) => forsendelse.DigitalPostParametre = StralforsHandler.ContentTypeId == null ? null : new DigitalPostParametreType() { MeddelelseIndholdstypeIdentifikator = StralforsHandler.ContentTypeId };

    private static void AddPostalMailParameters(
      ForsendelseIType forsendelse,
      PostKategoriKodeType postalType)
    {
      forsendelse.PostParametre = new PostParametreType()
      {
        PostKategoriKode = postalType
      };
    }

    /// <summary>
    /// Sends the payload of one dispatch. An earlier delivery of the same dispatch (409 with
    /// StatusKode 1212) reads as success; any other error is thrown.
    /// </summary>
    public HttpStatusCode SendDispatch(string dispatchId, string payload)
    {
      // The certificate interceptor is added before the request is bound and sent, so the request
      // goes out through it.
      ISession session = RamoneConfiguration.NewSession(UriFactory.New(StralforsHandler.HostUrl, "output manager host URL"));
      session.RequestInterceptors.Add(new RamoneCertificateInjector());
      Request request = session.Bind(string.Format("/fjernprint/1.0.0/{0}/forsendelse/{1}", StralforsHandler.SystemId, dispatchId));
      if (StralforsHandler.LogAllPayloads)
        StralforsHandler.Logger.Debug(payload);
      // For a dispatch already delivered (409 with StatusKode 1212), this returns
      // HttpStatusCode.Conflict rather than a 2xx code, so callers must treat 409 as a success.
      using (Response<string> response = StralforsHandler.HandleError(p => request.AsXml().AcceptXml().Post<string>(p), payload, session, dispatchId))
        return response.StatusCode;
    }

    /// <summary>
    /// Reads the events that the service has logged for one dispatch.
    /// </summary>
    public List<ForsendelseHaendelseType> GetDispatchLog(string dispatchId)
    {
      ISession session = RamoneConfiguration.NewSession(UriFactory.New(StralforsHandler.HostUrl, "output manager host URL"));
      session.RequestInterceptors.Add(new RamoneCertificateInjector());
      // For SystemId "S1" and dispatch id "D7", the path is
      // /fjernprint/1.0.0/S1/forsendelse/D7/haendelse.
      Request request = session.Bind(string.Format("/fjernprint/1.0.0/{0}/forsendelse/{1}/haendelse", StralforsHandler.SystemId, dispatchId));
      using (Response<string> response = request.AcceptXml().Get<string>())
      {
        if (StralforsHandler.LogAllPayloads)
          StralforsHandler.Logger.Debug(response.Body);
        // Nothing here catches errors, so a failed GET or a body that does not deserialize reaches
        // the caller unchanged.
        return ForsendelseHaendelseSamlingType.Deserialize(response.Body).ForsendelseHaendelse;
      }
    }

    public KanalValgKodeType GetChannelChoice(string cxr)
    {
      ISession session = RamoneConfiguration.NewSession(UriFactory.New(StralforsHandler.HostUrl, "output manager host URL"));
      session.RequestInterceptors.Add(new RamoneCertificateInjector());
      // A ContentTypeId adds a fourth segment. For SystemId "S1", CXR "C", DispatchTypeId "T" and
      // no content type, the path is /fjernprint/1.0.0/S1/kanal/valg/digitalpost/C/T.
      string str = StralforsHandler.ContentTypeId == null ? string.Format("/fjernprint/1.0.0/{0}/kanal/valg/digitalpost/{1}/{2}", StralforsHandler.SystemId, cxr, StralforsHandler.DispatchTypeId) : string.Format("/fjernprint/1.0.0/{0}/kanal/valg/digitalpost/{1}/{2}/{3}", StralforsHandler.SystemId, cxr, StralforsHandler.DispatchTypeId, StralforsHandler.ContentTypeId);
      Request request = session.Bind(str);
      StralforsHandler.Logger.Debug("Sending GET to " + StralforsHandler.HostUrl + str);
      try
      {
        using (Response<string> response = request.AcceptXml().Get<string>())
        {
          if (StralforsHandler.LogAllPayloads)
            StralforsHandler.Logger.Debug(response.Body);
          return KanalValgResultatType.Deserialize(response.Body).KanalValgKode;
        }
      }
      catch (WebException ex)
      {
        // A 404 protocol error becomes an "Unknown CXR" message. Any other WebException is
        // rethrown as a UIApplicationException with its own message, and both keep the original as
        // the inner exception.
        if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
        {
          if (((HttpWebResponse) ex.Response).StatusCode == HttpStatusCode.NotFound)
            throw new UIApplicationException(StralforsHandler._("Unknown CXR '{0}'.", cxr), ex);
        }
        throw new UIApplicationException(ex.Message, ex);
      }
    }
  }
}
