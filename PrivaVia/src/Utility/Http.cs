using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Collections.Specialized;

namespace PrivaVia.Utility
{

    public class Http
    {
        public Http()
        {
        }

        /// <summary>
        /// Uploads a file using multipart/form-data method
        /// </summary>
        /// <param name="uploaddata">File data (text data)</param>
        /// <param name="url">The URL to upload the file to</param>
        /// <param name="fileFormName">The name/identifier of the file on the form</param>
        /// <param name="fileName">The name of the file on the server, may not be truncated</param>
        /// <param name="contenttype">content type of uploaded form (e.g. "text/plain")</param>
        /// <param name="querystring">Name-value collection that is appended to (class supplied url) as the query-string</param>
        /// <param name="cookies">CookieContainer to use as session (e.g. containing SSC login)</param>
        /// <param name="TimeOut">Http-post timeout in milliseconds</param>
        /// <returns></returns>
        public static string UploadFile(string uploaddata, string url, string fileFormName, string fileName, string contenttype, NameValueCollection querystring, CookieContainer cookies, int TimeOut)
        {
            // Set default values if no values are supplied
            if (fileFormName == null || fileFormName.Length == 0)
            {
                fileFormName = "file";
            }
            if (contenttype == null || contenttype.Length == 0)
            {
                contenttype = "application/octet-stream";
            }
            if (fileName == null || fileName.Length == 0)
            {
                fileName = "importfile.txt";
            }


            // Construct the query string by appending each key/value pair to the final string
            string postdata = "?";
            if (querystring != null)
            {
                foreach (string key in querystring.Keys)
                {
                    postdata = postdata + key + "=" + querystring.Get(key) + "&";
                }
            }

            Uri uri = new Uri(url + postdata);


            // Generate post objects
            Stream memStream = new MemoryStream();
            // The boundary is the current tick count in hex, prefixed with dashes. It is not
            // checked against the file data.
            var boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.CookieContainer = cookies;

            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webRequest.Method = "POST";

            // Build up the post message header
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", fileFormName, fileName);
            sb.AppendFormat("Content-Type: {0}\r\n", contenttype);
            sb.Append("\r\n");

            string postHeader = sb.ToString();
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(postHeader);

            // Build the trailing boundary string as a byte array
            // ensuring the boundary appears on a line by itself
            byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            long length = postHeaderBytes.Length + uploaddata.Length + boundaryBytes.Length;
            // ContentLength has to be set before GetRequestStream is called.
            webRequest.ContentLength = length;
            webRequest.Timeout = TimeOut;

            Stream requestStream = webRequest.GetRequestStream();

            // Write out our post header
            requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);


            StreamWriter writer = new StreamWriter(requestStream, System.Text.Encoding.Default);
            writer.Write(uploaddata);
            // Flush pushes the buffered text into requestStream before the trailing boundary is
            // written to it directly; without it the data would land after the boundary.
            writer.Flush();

            // Write out the trailing boundary
            requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);


            // Read response from server
            WebResponse responce = webRequest.GetResponse();
            Stream s = responce.GetResponseStream();
            StreamReader sr = new StreamReader(s);
            string strresult = sr.ReadToEnd();

            sr.Close();
            s.Close();

            // Closing the writer also closes requestStream.
            writer.Close();

            requestStream.Close();
            return strresult;
        }

        public static string UploadFile(Stream uploadFile, string url, string fileFormName, string fileName, string contenttype, NameValueCollection querystring, CookieContainer cookies, int TimeOut)
        {

            int bufferSize = 4096;


            #region Set some default values

            // Set default values if no values are supplied
            if (fileFormName == null || fileFormName.Length == 0)
            {
                fileFormName = "file";
            }
            if (contenttype == null || contenttype.Length == 0)
            {
                contenttype = "application/octet-stream";
            }
            if (fileName == null || fileName.Length == 0)
            {
                fileName = "importfile.txt";
            }
            #endregion

            #region Construct the querystring

            // Construct the query string by appending each key/value pair to the final string
            string postdata = "?";
            if (querystring != null)
            {
                foreach (string key in querystring.Keys)
                {
                    postdata = postdata + key + "=" + querystring.Get(key) + "&";
                }
            }
            Uri uri = new Uri(url + postdata);
            #endregion


            // Generate post objects
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
            webrequest.ContentType = "multipart/form-data; boundary=" + boundary;

            webrequest.Method = "POST";

            webrequest.UnsafeAuthenticatedConnectionSharing = true;
            // The request sends the credentials of the current process identity.
            webrequest.Credentials = CredentialCache.DefaultCredentials;

            webrequest.UnsafeAuthenticatedConnectionSharing = true;
            webrequest.PreAuthenticate = false;

            // Set the timeout
            webrequest.Timeout = TimeOut;

            // A fresh container is used when none is given, so cookies set by the response are
            // still accepted for this request.
            if (cookies == null) webrequest.CookieContainer = new CookieContainer(); else webrequest.CookieContainer = cookies;

            



            // Build up the post message header
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", fileFormName, fileName);
            sb.AppendFormat("Content-Type: {0}\r\n", contenttype);
            sb.Append("\r\n");

            string postHeader = sb.ToString();
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(postHeader);

            // Build the trailing boundary string as a byte array
            // ensuring the boundary appears on a line by itself
            byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            // The stream must support Length.
            long length = postHeaderBytes.Length + uploadFile.Length + boundaryBytes.Length;
            webrequest.ContentLength = length;

            Stream requestStream = webrequest.GetRequestStream();

            // Write out our post header
            requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);

            // Write out the file contents
            byte[] buffer = new Byte[bufferSize];
            int bytesRead = 0;
            int fileSize = (int)uploadFile.Length;

            double d;
            double oldD = -1;

            while (bytesRead < fileSize)
            {
                // Read file in chunks, write to filestream
                int bytesSent = uploadFile.Read(buffer, 0, bufferSize);
                // A stream that ends early stops the loop instead of spinning.
                if (bytesSent == 0)
                    break;
                requestStream.Write(buffer, 0, bytesSent);
                bytesRead += bytesSent;

                d = ((double)bytesRead / fileSize) * 100;
                // Progress is logged only after it rises by more than one point. Because oldD
                // starts at -1, the first chunk always logs. Example: 10000 bytes in 4096-byte
                // chunks logs 40.96%, 81.92% and 100%.
                if (d - oldD > 1)
                {
                    Console.WriteLine("{0}% - {1} bytes", d, bytesRead);
                    oldD = d;
                }
            }
            requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);

            // Read response from server
            WebResponse responce = webrequest.GetResponse();
            Stream s = responce.GetResponseStream();
            StreamReader sr = new StreamReader(s);
            string strresult = sr.ReadToEnd();

            sr.Close();
            s.Close();

            requestStream.Close();
            return strresult;
        }

        public static string ConvertHttpPostDataToJson(Stream data, Encoding encoding)
        {
            var reader = new StreamReader(data, encoding);
            var httpPostData = reader.ReadToEnd();
            return ConvertHttpPostDataToJson(httpPostData);
        }

        public static string ConvertHttpPostDataToJson(string httpPostData)
        {
            var dict = new Dictionary<string, string>();
            // Each pair must contain '='. A repeated key makes dict.Add throw ArgumentException.
            var pairs = httpPostData.Split('&');
            foreach (var pair in pairs)
            {
                var keyValue = pair.Split('=');
                dict.Add(WebUtility.UrlDecode(keyValue[0]), WebUtility.UrlDecode(keyValue[1]));
            }

            var sb = new StringBuilder();
            sb.Append("{");
            foreach (var kvPair in dict)
                sb.AppendFormat("\"{0}\":\"{1}\",", kvPair.Key, kvPair.Value.Replace("\\", "\\\\").Replace("\\\\n", "\\n").Replace("\"", "\\\""));
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Keys must match the data member names of T, and every value arrives as a JSON string.
        /// </summary>
        public static T ConvertHttpPostDataToObject<T>(string httpPostData) where T : new()
        {
            var json = ConvertHttpPostDataToJson(httpPostData);

            var serializer = new DataContractJsonSerializer(typeof(T));
            return (T)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));
        }
    }
}
