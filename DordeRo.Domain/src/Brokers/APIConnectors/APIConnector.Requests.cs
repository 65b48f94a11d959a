using DordeRo.Domain.Helpers;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        /// <summary>
        /// Sends a GET; returns the response body, or null when the request fails (the error is
        /// logged).
        /// </summary>
        internal static string GetRequest(LogMessenger log, string url, WebHeaderCollection headers = null)
        {
            return SendRequest(log, "GET", url, headers, null, null);
        }

        /// <summary>
        /// Sends a POST with the body as UTF-8; returns the response body, or null on failure.
        /// </summary>
        internal static string PostRequest(LogMessenger log, string url, WebHeaderCollection headers, string body, string contentType)
        {
            return SendRequest(log, "POST", url, headers, body, contentType);
        }

        /// <summary>
        /// Sends a PUT with a JSON body; returns the response body, or null on failure.
        /// </summary>
        internal static string PutRequest(LogMessenger log, string url, WebHeaderCollection headers, string body)
        {
            return SendRequest(log, "PUT", url, headers, body, "application/json");
        }

        private static string SendRequest(LogMessenger log, string method, string url, WebHeaderCollection headers, string body, string contentType)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                if (headers != null)
                {
                    request.Headers.Add(headers);
                }

                if (body != null)
                {
                    request.ContentType = contentType;
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // The query is left out of the log, as it may carry a key.
                log?.AppendError($"{method} {url.Split('?')[0]} failed: {ex.Message}");
                return null;
            }
        }
    }
}
