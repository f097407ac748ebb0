// A small replacement for Ramone, written from the project's calls: requests built fluently and
// sent with HttpWebRequest, and their responses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Ramone
{
    public class Request
    {
        private readonly List<string> accept = new List<string>();
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly List<Action<HttpWebRequest>> headersReady = new List<Action<HttpWebRequest>>();
        private MediaType contentType;
        private object body;
        private string method;

        public ISession Session { get; }
        public Uri Url { get; private set; }

        public Request(ISession session, Uri url)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session));
            Url = url ?? throw new ArgumentNullException(nameof(url));
        }

        public Request(Uri url) : this(RamoneConfiguration.NewSession(), url) { }

        public Request(string url) : this(new Uri(url)) { }

        public Request Accept(string mediaType)
        {
            accept.Add(mediaType);
            return this;
        }

        public Request Accept(MediaType mediaType) => Accept(mediaType.FullType);
        public Request AcceptJson() => Accept(MediaType.ApplicationJson);
        public Request AcceptXml() => Accept(MediaType.ApplicationXml);

        public Request ContentType(MediaType mediaType)
        {
            contentType = mediaType;
            return this;
        }

        public Request ContentType(string mediaType) => ContentType(new MediaType(mediaType));
        public Request AsJson() => ContentType(MediaType.ApplicationJson);
        public Request AsXml() => ContentType(MediaType.ApplicationXml);
        public Request AsFormUrlEncoded() => ContentType(MediaType.ApplicationFormUrlEncoded);
        public Request AsMultipartFormData() => ContentType(MediaType.MultipartFormData);

        /// <summary>Adds the pairs to the address's query string, escaped; the request itself changes.</summary>
        public Request AddQueryParameters(IDictionary<string, string> parameters)
        {
            var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            var builder = new UriBuilder(Url);
            builder.Query = string.IsNullOrEmpty(builder.Query) ? query : builder.Query.TrimStart('?') + "&" + query;
            Url = builder.Uri;
            return this;
        }

        public Request Header(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        public Request Body(object body)
        {
            this.body = body;
            return this;
        }

        /// <summary>The method that Submit sends.</summary>
        public Request Method(string method)
        {
            this.method = method;
            return this;
        }

        /// <summary>Runs on the outgoing HttpWebRequest once its headers are set.</summary>
        public Request OnHeadersReady(Action<HttpWebRequest> action)
        {
            headersReady.Add(action);
            return this;
        }

        public Response Get() => Execute("GET", null);
        public Response<T> Get<T>() where T : class => Execute<T>("GET", null);
        public Response Post(object body = null) => Execute("POST", body);
        public Response<T> Post<T>(object body = null) where T : class => Execute<T>("POST", body);
        public Response Put(object body = null) => Execute("PUT", body);
        public Response<T> Put<T>(object body = null) where T : class => Execute<T>("PUT", body);
        public Response Delete() => Execute("DELETE", null);
        public Response<T> Delete<T>() where T : class => Execute<T>("DELETE", null);
        public Response Submit() => Execute(method ?? "GET", null);
        public Response<T> Submit<T>() where T : class => Execute<T>(method ?? "GET", null);

        public AsyncRequest Async() => new AsyncRequest(this);

        public Response Execute(string method, object body) => new Response(Send(method, body ?? this.body), Session);

        public Response<T> Execute<T>(string method, object body) where T : class => new Response<T>(Send(method, body ?? this.body), Session);

        /// <summary>
        /// Sends the request; the session's interceptors see it once its headers are set and again
        /// when the body is sent. A status of 400 or above throws WebException, as HttpWebRequest does.
        /// </summary>
        private HttpWebResponse Send(string method, object body)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = method;
            if (accept.Count > 0)
                request.Accept = string.Join(", ", accept);
            foreach (var header in headers)
                request.Headers.Add(header.Key, header.Value);

            byte[] data = null;
            if (body != null)
            {
                var mediaType = contentType;
                var writer = Session.Service.CodecManager.GetWriter(body.GetType(), ref mediaType);
                using (var buffer = new MemoryStream())
                {
                    var context = new WriterContext { HttpStream = buffer, Data = body, MediaType = mediaType, Session = Session };
                    writer.WriteTo(context);
                    data = buffer.ToArray();
                    request.ContentType = context.MediaType.FullType;
                }
                request.ContentLength = data.Length;
            }
            else if (contentType != null && method != "GET" && method != "DELETE")
            {
                request.ContentType = contentType.FullType;
                request.ContentLength = 0;
            }

            var requestContext = new RequestContext(request, Session);
            foreach (var action in headersReady)
                action(request);
            foreach (var interceptor in Session.RequestInterceptors)
                interceptor.HeadersReady(requestContext);

            if (data != null)
                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            foreach (var interceptor in Session.RequestInterceptors)
                interceptor.DataSent(requestContext);

            var response = (HttpWebResponse)request.GetResponse();
            var responseContext = new ResponseContext(response, Session);
            foreach (var interceptor in Session.ResponseInterceptors)
                interceptor.ResponseReady(responseContext);
            return response;
        }
    }

    public class AsyncRequest
    {
        private readonly Request request;

        public AsyncRequest(Request request)
        {
            this.request = request;
        }

        public Task<Response> Get() => Task.Run(() => request.Get());
        public Task<Response<T>> Get<T>() where T : class => Task.Run(() => request.Get<T>());
        public Task<Response> Post(object body = null) => Task.Run(() => request.Post(body));
        public Task<Response<T>> Post<T>(object body = null) where T : class => Task.Run(() => request.Post<T>(body));
        public Task<Response> Put(object body = null) => Task.Run(() => request.Put(body));
        public Task<Response> Delete() => Task.Run(() => request.Delete());
        public Task<Response<T>> Delete<T>() where T : class => Task.Run(() => request.Delete<T>());
    }

    /// <summary>A response whose body is read, once, on first use of Body.</summary>
    public class Response : IDisposable
    {
        private object body;
        private bool bodyRead;

        public HttpWebResponse WebResponse { get; }
        public ISession Session { get; }
        public HttpStatusCode StatusCode => WebResponse.StatusCode;
        public WebHeaderCollection Headers => WebResponse.Headers;
        public MediaType ContentType => string.IsNullOrEmpty(WebResponse.ContentType) ? null : new MediaType(WebResponse.ContentType);
        public long ContentLength => WebResponse.ContentLength;

        public Response(HttpWebResponse response, ISession session)
        {
            WebResponse = response;
            Session = session;
        }

        /// <summary>The body as the type asked for (text when none was); null for an empty body.</summary>
        public object Body => ReadBody(typeof(object));

        /// <summary>The body read as T with the session's codecs; null for an empty body.</summary>
        public T Decode<T>() where T : class => (T)ReadBody(typeof(T));

        protected object ReadBody(Type type)
        {
            if (!bodyRead)
            {
                bodyRead = true;
                using (var stream = WebResponse.GetResponseStream())
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    if (buffer.Length > 0)
                    {
                        buffer.Position = 0;
                        var reader = Session.Service.CodecManager.GetReader(type, ContentType);
                        body = reader.ReadFrom(new ReaderContext { HttpStream = buffer, DataType = type, MediaType = ContentType, Session = Session });
                    }
                }
            }
            return body;
        }

        public void Dispose()
        {
            WebResponse.Dispose();
        }
    }

    public class Response<T> : Response where T : class
    {
        public Response(HttpWebResponse response, ISession session) : base(response, session) { }

        public new T Body => (T)ReadBody(typeof(T));
    }

    public static class HttpWebResponseExtensions
    {
        /// <summary>Wraps a response got elsewhere, such as from a WebException, to read its body with the session's codecs.</summary>
        public static Response<T> AsRamoneResponse<T>(this HttpWebResponse response, ISession session) where T : class
            => new Response<T>(response, session);
    }
}
