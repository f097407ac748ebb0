/*
 * Builds relative URI templates for the digital mail REST API, in a Danish and an English form.
 * The templates cover checking whether a recipient is registered and addressing a single dispatch
 * by id. The registration variants take the system and content type ids from a
 * DigitalMailConfiguration, so they can throw when content type ids are unset.
 */
using PrivaVia.Database;
using log4net;
using Ramone;
using Tavis.UriTemplates;

namespace DigitalMail.Server.Utilities;

/// <summary>
/// Helper methods for digital mail.
/// </summary>
public class DigitalMailHelper
  {
    /// <summary>
    /// Gets the check if recipient is regisered for digital mail in Denmark uri.
    /// </summary>
    public static UriTemplate GetDanishAPIRegisteredUri(DigitalMailConfiguration configuration, string strippedCxr)
    {
      UriTemplate template = new UriTemplate("oio/V1.svc/afsendersystem/{systemId}/tilmeldinger/{contentTypeId}{?cpr,cvr}");
      template.SetParameter("systemId", configuration.SystemId);
      template.SetParameter("contentTypeId", configuration.ContentTypeId);
      // The stripped number's length picks the query parameter: 10 characters fill cpr and 8 fill
      // cvr. A parameter set to null is left out of the expansion, so any other length sends
      // neither.
      template.SetParameter("cpr", strippedCxr.Length == 10 ? strippedCxr : null);
      template.SetParameter("cvr", strippedCxr.Length == 8 ? strippedCxr : null);
      return template;
    }

    /// <summary>
    /// Gets the check if recipient is regisered for digital mail in UK uri.
    /// </summary>
    public static UriTemplate GetEnglishAPIRegisteredUri(DigitalMailConfiguration configuration, string strippedCxr, string countryCode)
    {
      UriTemplate template = new UriTemplate("int/rest/srv.svc/3/dispatchsystem/{systemId}/registration/{contentTypeId}{?usernationality,usertype,userid}");
      template.SetParameter("systemId", configuration.SystemId);
      template.SetParameter("contentTypeId", configuration.ContentTypeId);
      template.SetParameter("usernationality", countryCode);
      // A length of 8 marks the user as type V and any other length as P, while userid always
      // carries the full number.
      template.SetParameter("usertype", strippedCxr.Length == 8 ? "V" : "P");
      template.SetParameter("userid", strippedCxr);
      return template;
    }

    public static UriTemplate GetDanishAPIDispatchUri(int systemId, string dispatchId)
    {
      // The dispatch templates take a plain system id rather than a configuration, so they need no
      // settings lookup.
      UriTemplate template = new UriTemplate("oio/V1.svc/afsendersystem/{systemId}/afsendelser/{dispatchId}");
      template.SetParameter("systemId", systemId);
      template.SetParameter("dispatchId", dispatchId);
      return template;
    }

    public static UriTemplate GetEnglishAPIDispatchUri(int systemId, string dispatchId)
    {
      UriTemplate template = new UriTemplate("int/rest/srv.svc/3/dispatchsystem/{systemId}/dispatches/{dispatchId}");
      template.SetParameter("systemId", systemId);
      template.SetParameter("dispatchId", dispatchId);
      return template;
    }
  }
