/*
 * Builds HttpRequestMessage objects from a base URL, an optional JSON body and a dictionary of
 * parameters. The dictionary becomes a URL-encoded query string that is appended to the URL. The
 * POST builder always attaches the body as UTF-8 application/json content and adds an Accept
 * header. The GET builder attaches content only when a body is given. Both builders catch
 * exceptions, print the message and return null, so callers must check for null before sending.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using PageSenseSDK.Constants;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;

namespace PageSenseSDK.Http
{
    public class HttpRequestBuilder
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(HttpRequestBuilder).FullName);

        /// <summary>
        /// Create HTTP POST Request for a particular URL with added headers and parameters
        /// </summary>
        /// <param name="requestUrl">Base url of the request</param>
        /// <param name="requestBody">Body of the request</param>
        /// <param name="requestParameters">A mandatory set of headers and parameters required for the request</param>
        /// <returns>The Http POST request object</returns>
        public static HttpRequestMessage CreateHttpPostRequest(string requestUrl, string requestBody, Dictionary<string, string> requestParameters)
        {
            try
            {
                // The query string starts with '?' when there are parameters and is empty
                // otherwise, so plain concatenation gives either the bare URL or the URL plus its
                // query. requestUrl should therefore carry no query of its own.
                string strRequestParameters = ConvertRequestParamsToString(requestParameters);
                string completeUrl = requestUrl + strRequestParameters;
                // StringContent throws on a null requestBody, and the catch below turns that into
                // a null return, so POST callers need a non-null body.
                HttpRequestMessage requestMessageObj = new HttpRequestMessage(HttpMethod.Post, completeUrl)
                {
                    Content = new StringContent(requestBody, Encoding.UTF8, "application/json")
                };
                // Only POST requests get the Accept header; the GET builder adds no headers.
                requestMessageObj.Headers.Add(HttpConstants.ACCEPT_HEADER, HttpConstants.ACCEPT_HEADER_VALUE);
                return requestMessageObj;
            }
            catch (Exception e)
            {
                // Failures are printed to standard output, and the caller receives null instead of
                // an exception.
                Console.WriteLine("Error creating HTTP request: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Create HTTP GET request for a particular Url with added parameters and headers.
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <param name="requestBody"></param>
        /// <param name="requestParameters"></param>
        /// <returns></returns>
        public static HttpRequestMessage CreateHttpGetRequest(string requestUrl, string requestBody, Dictionary<string, string> requestParameters)
        {
            try
            {
                string strRequestParameters = ConvertRequestParamsToString(requestParameters);
                string completeUrl = requestUrl + strRequestParameters;
                HttpRequestMessage requestMessageObj = new HttpRequestMessage(HttpMethod.Get, completeUrl);
                // A null or empty body leaves the GET request without content, which is how the
                // request classes call it, since they pass null.
                if (!string.IsNullOrEmpty(requestBody))
                {
                    requestMessageObj.Content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                }
                return requestMessageObj;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error creating HTTP request: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Produces the same ?key=value&amp;key=value layout as ConvertRequestParamsToString but
        /// encodes with WebUtility.UrlEncode; null or empty input yields an empty string.
        /// </summary>
        public static string ConvertRequestParamsToString1(Dictionary<string, string> requestParameters)
        {
            if (requestParameters == null || requestParameters.Count == 0)
            {
                return string.Empty;
            }
            StringBuilder queryBuilder = new StringBuilder();
            int i = 0;
            foreach (var param in requestParameters)
            {
                queryBuilder.Append(i == 0 ? '?' : '&');
                queryBuilder.Append(WebUtility.UrlEncode(param.Key));
                queryBuilder.Append('=');
                queryBuilder.Append(WebUtility.UrlEncode(param.Value));
                i++;
            }
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Builds the query string that both builders use, encoding each key and value with
        /// HttpUtility.UrlEncode in the dictionary's enumeration order. For {"type":"2","raw":"a
        /// b"} it returns "?type=2&amp;raw=a+b"; a null or empty dictionary gives an empty string.
        /// </summary>
        private static String ConvertRequestParamsToString(Dictionary<string, string> requestParameters)
        {
            int i = 1;
            StringBuilder builder = new StringBuilder();
            if (ValidateHashMap(requestParameters))
            {
                foreach (var parameter in requestParameters)
                {
                    // i is a first-item flag: it moves from 1 to 2 after '?' is written and never
                    // changes again, so every later pair is preceded by '&'.
                    if (i == 1)
                    {
                        builder.Append('?');
                        i++;
                    }
                    else
                    {
                        builder.Append('&');
                    }
                    builder.Append(HttpUtility.UrlEncode(parameter.Key));
                    builder.Append('=');
                    builder.Append(HttpUtility.UrlEncode(parameter.Value));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// validate the request parameters (collection of parameters)
        /// </summary>
        /// <param name="requestParameters">Parameters needed for the url</param>
        /// <returns>Returns true or false</returns>
        private static Boolean ValidateHashMap(Dictionary<string, string> requestParameters)
        {
            // Null and empty dictionaries are treated alike, and both produce no query string.
            if (requestParameters != null && requestParameters.Count > 0)
                return true;
            else
                return false;
        }
    }
}
