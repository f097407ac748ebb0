// A small replacement for Ramone, written from the project's calls: sessions, services and
// request/response interceptors.
using System;
using System.Collections.Generic;
using System.Net;
using Tavis.UriTemplates;

namespace Ramone
{
    /// <summary>Called for each request of a session: once its headers are set, and once its body is sent.</summary>
    public interface IRequestInterceptor
    {
        void HeadersReady(RequestContext context);
        void DataSent(RequestContext context);
    }

    public interface IResponseInterceptor
    {
        void ResponseReady(ResponseContext context);
    }

    public class RequestContext
    {
        public HttpWebRequest Request { get; }
        public ISession Session { get; }

        public RequestContext(HttpWebRequest request, ISession session)
        {
            Request = request;
            Session = session;
        }
    }

    public class ResponseContext
    {
        public HttpWebResponse Response { get; }
        public ISession Session { get; }

        public ResponseContext(HttpWebResponse response, ISession session)
        {
            Response = response;
            Session = session;
        }
    }

    /// <summary>Settings for the form encoding of arrays: ArrayFormat takes the name and the index.</summary>
    public class ObjectSerializerSettings
    {
        public string ArrayFormat { get; set; } = "{0}[{1}]";
    }

    /// <summary>What sessions share: the codecs.</summary>
    public interface IService
    {
        ICodecManager CodecManager { get; }
    }

    public class RamoneService : IService
    {
        public ICodecManager CodecManager { get; } = new CodecManager();
    }

    public interface ISession
    {
        IService Service { get; }
        Uri BaseUri { get; }
        List<IRequestInterceptor> RequestInterceptors { get; }
        List<IResponseInterceptor> ResponseInterceptors { get; }
        /// <summary>Values kept for the session's lifetime, such as OAuth2 settings and tokens.</summary>
        IDictionary<string, object> Items { get; }
        Request Bind(string url, object parameters = null);
        Request Bind(Uri url);
    }

    public class RamoneSession : ISession
    {
        public IService Service { get; }
        public Uri BaseUri { get; }
        public List<IRequestInterceptor> RequestInterceptors { get; } = new List<IRequestInterceptor>();
        public List<IResponseInterceptor> ResponseInterceptors { get; } = new List<IResponseInterceptor>();
        public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();

        public RamoneSession(IService service, Uri baseUri)
        {
            Service = service;
            BaseUri = baseUri;
        }

        /// <summary>
        /// The url may be an RFC 6570 template filled from the properties of parameters; a relative
        /// result, also a path that begins with '/', is taken relative to the session's base address.
        /// </summary>
        public Request Bind(string url, object parameters = null)
        {
            if (parameters != null)
            {
                var template = new UriTemplate(url);
                foreach (var p in parameters.GetType().GetProperties())
                    template.SetParameter(p.Name, p.GetValue(parameters)?.ToString());
                url = template.Resolve();
            }
            var uri = new Uri(url, url.StartsWith("/") ? UriKind.Relative : UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri)
            {
                if (BaseUri == null)
                    throw new InvalidOperationException($"Cannot bind the relative url '{url}' in a session without a base address.");
                uri = new Uri(new Uri(BaseUri.ToString().TrimEnd('/') + "/"), url.TrimStart('/'));
            }
            return new Request(this, uri);
        }

        public Request Bind(Uri url) => Bind(url.ToString());
    }

    public static class RamoneConfiguration
    {
        /// <summary>The service every new session uses unless given another; its codecs are shared.</summary>
        public static IService DefaultService { get; } = new RamoneService();

        public static ObjectSerializerSettings SerializerSettings { get; } = new ObjectSerializerSettings();

        public static ISession NewSession() => new RamoneSession(DefaultService, null);

        public static ISession NewSession(Uri baseUri) => new RamoneSession(DefaultService, baseUri);
    }
}
