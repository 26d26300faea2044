/*
 * Minimal HTTP client. IsAvailable probes a server with a HEAD request and reduces every outcome
 * to true or false, swallowing all errors. PostData sends a byte body and returns the response
 * text, letting errors reach the caller.
 */
using System;
using System.IO;
using System.Net;

namespace SELVEREN.Common.Web
{
    public class HttpServer : IHttpServer
    {
        public bool IsAvailable(Uri serverUri)
        {
            try
            {
                // A URI that does not produce an HttpWebRequest, such as a file URI, falls through
                // to the final false.
                var request = WebRequest.Create(serverUri) as HttpWebRequest;
                if (request != null)
                {
                    // In milliseconds; a timeout throws and is caught below as unavailable.
                    request.Timeout = 3000;
                    request.Method = WebRequestMethods.Http.Head;
                    using (var response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response != null)
                        {
                            var code = (int)response.StatusCode;
                            // Statuses 100-399 count as available; HttpWebRequest throws a
                            // WebException for 4xx and 5xx, so those reach the catch and give
                            // false.
                            if (code >= 100 && code < 400)
                            {
                                // Success code
                                return true;
                            }

                            if (code >= 500 && code <= 510)
                            {
                                // Error code
                                return false;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Gobble all exceptions just to test
                return false;
            }

            return false;
        }

        public string PostData(Uri postUri, byte[] data, int timeout, string contentType)
        {
            // Timeout is in milliseconds, and ContentLength matches data.Length because the whole
            // array is written in one call.
            var req = WebRequest.Create(postUri);
            req.Method = "POST";
            req.ContentType = contentType;

            req.ContentLength = data.Length;
            req.Timeout = timeout;

            using (var stream = req.GetRequestStream())
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                stream.Write(data, 0, data.Length);

                using (var resp = req.GetResponse())
                {
                    if (resp == null)
                    {
                        return string.Empty;
                    }

                    using (var responseStream = resp.GetResponseStream())
                    {
                        if (responseStream == null)
                        {
                            return string.Empty;
                        }

                        // StreamReader defaults to UTF-8 unless a byte order mark indicates
                        // another encoding.
                        using (var sr = new StreamReader(responseStream))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
