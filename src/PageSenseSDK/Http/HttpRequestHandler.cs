/*
 * Sends ApiRequest objects to the PageSense server through one HttpClient held in a static field,
 * so every handler instance shares it. Each factory call disposes the existing client and builds a
 * new one with the given timeout, and Close cancels and disposes that shared client.
 * ProcessRequest and ProcessSyncRequest choose a send path from the request type, ask the request
 * for its HttpRequestMessage and return the response body. Every path catches and logs exceptions
 * and returns null. A null result can mean a network error, a non-success status or an unhandled
 * request type.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using PageSenseSDK.Constants;
using PageSenseSDK.Logging;
using PageSenseSDK.Request;

namespace PageSenseSDK.Http
{
    public class HttpRequestHandler
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(Services.ExperimentLaunch).FullName);
        /// <summary>
        /// This field is static and shared by all handler instances; each constructor call replaces
        /// it and Close disposes it.
        /// </summary>
        private static HttpClient httpClient;

        /// <summary>
        /// Constructor to initialise the Http Request Handler with default config values.
        /// </summary>
        /// <param name="timeoutSeconds"></param>
        private HttpRequestHandler(int timeoutSeconds = 100)
        {
            // Methods read the static field on every call, so handlers created earlier go on to
            // use the client built below.
            if (httpClient != null)
            {
                httpClient.Dispose();
            }
            // Timeout is in seconds, and the default factory passes 100. A zero or negative value
            // gives a span that HttpClient.Timeout rejects with an exception, which is not caught
            // here, after the old client has already been disposed.
            httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(timeoutSeconds),
            };
        }

        /// <summary>
        /// This method is used to initialize the Http Request Handler using default configurations.
        /// </summary>
        /// <returns></returns>
        public static HttpRequestHandler GetDefaultRequestHandler()
        {
            // Equivalent to GetCustomRequestHandler(100).
            return new HttpRequestHandler(100);
        }

        /// <summary>
        /// This method is used to initialize the Http Request Handler using custom configurations.
        /// </summary>
        /// <param name="timeoutSeconds">Pass custom time value to initialise Request</param>
        /// <returns></returns>
        public static HttpRequestHandler GetCustomRequestHandler(int timeoutSeconds)
        {
            return new HttpRequestHandler(timeoutSeconds);
        }

        /// <summary>
        /// Method to process request based on the request type.
        /// </summary>
        /// <param name="apiRequest">ApiRequest object of the type respective to the request used</param>
        /// <returns>Response string</returns>
        public async Task<String> ProcessRequest(ApiRequest apiRequest)
        {
            string responseString = null;
            try
            {
                // Both tracking request types go through SendAsync with the full built message, so
                // its method, headers and content are sent as built.
                if (apiRequest.GetApiRequestType().Equals(ApiRequestConstants.ApiRequestType.USER_TRACKING_REQUEST) || apiRequest.GetApiRequestType().Equals(ApiRequestConstants.ApiRequestType.GOAL_TRACKING_REQUEST))
                {
                    responseString = await SendRequestAsync(apiRequest);
                }
                // Project-setting requests take the GetRequestAsync path. A request type that
                // matches neither check leaves responseString null.
                if (apiRequest.GetApiRequestType().Equals(ApiRequestConstants.ApiRequestType.PROJECT_SETTING_UPDATE_REQUEST))
                {
                    responseString = await GetRequestAsync<string>(apiRequest);
                }
            }
            catch (Exception e)
            {
                // A null apiRequest also ends up here, because calling GetApiRequestType on it
                // throws.
                responseString = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }

            return responseString;
        }

        /// <summary>
        /// Method to process request based on the request type and returns a sync response.
        /// </summary>
        /// <param name="apiRequest">ApiRequest object of the type respective to the request used</param>
        /// <returns>Response string</returns>
        public String ProcessSyncRequest(ApiRequest apiRequest)
        {
            string responseString = null;
            try
            {
                if (apiRequest.GetApiRequestType().Equals(ApiRequestConstants.ApiRequestType.USER_TRACKING_REQUEST) || apiRequest.GetApiRequestType().Equals(ApiRequestConstants.ApiRequestType.GOAL_TRACKING_REQUEST))
                {
                    responseString = SendSyncRequest(apiRequest);
                }
                // Unlike ProcessRequest, project-setting requests also use SendSyncRequest here,
                // so their message is sent through SendAsync with its own method and content.
                if (apiRequest.GetApiRequestType().Equals(ApiRequestConstants.ApiRequestType.PROJECT_SETTING_UPDATE_REQUEST))
                {
                    responseString = SendSyncRequest(apiRequest);
                }
            }
            catch (Exception e)
            {
                responseString = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return responseString;
        }

        /// <summary>
        /// Send Http Request to PageSense Server for an asynchronous task
        /// </summary>
        /// <param name="apiRequest">ApiRequest object of the type respective to the request used</param>
        /// <returns>Response string</returns>
        private async Task<String> SendRequestAsync(ApiRequest apiRequest)
        {
            String responseString = null;
            try
            {
                System.Threading.Thread.Sleep(1000);
                // GetHttpRequest can return null when building fails; SendAsync then throws, and
                // the catch turns that into a null result.
                HttpRequestMessage requestMessage = apiRequest.GetHttpRequest();
                LOGGER.Log(LoggerConstants.Level.INFO, "Trying to establish connection with the PageSense Server.");
                LOGGER.Log(LoggerConstants.Level.INFO, "Sending HTTP POST request for the URL " + requestMessage.RequestUri?.ToString());
                HttpResponseMessage responseMessage = await httpClient.SendAsync(requestMessage);
                // EnsureSuccessStatusCode throws on any non-2xx status, so such a response goes to
                // the catch and yields null instead of its body.
                responseMessage.EnsureSuccessStatusCode();

                if (responseMessage.IsSuccessStatusCode)
                {
                    responseString = await responseMessage.Content.ReadAsStringAsync();
                    // An empty body is still returned as an empty string; only the success log
                    // line is skipped.
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        LOGGER.Log(LoggerConstants.Level.INFO, "HTTP Post Request completed sucessfullty with response code : " + responseMessage.StatusCode.ToString());
                    }
                }
                else
                {
                    throw new Exception("Failed to get the response from the PageSense Server.");
                }
            }
            catch (Exception e)
            {
                responseString = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return responseString;
        }

        /// <summary>
        /// Send Request to PageSense for a non-asynchronous call.
        /// </summary>
        /// <param name="apiRequest">ApiRequest object of the type respective to the request used</param>
        /// <returns>Response string</returns>
        private String SendSyncRequest(ApiRequest apiRequest)
        {
            String responseString = null;
            try
            {
                System.Threading.Thread.Sleep(1000);
                HttpRequestMessage requestMessage = apiRequest.GetHttpRequest();
                LOGGER.Log(LoggerConstants.Level.INFO, "Trying to establish connection with the PageSense Server.");
                LOGGER.Log(LoggerConstants.Level.INFO, "Sending HTTP POST request for the URL " + requestMessage.RequestUri?.ToString());
                // .Result blocks the calling thread until the response arrives, and a failure in
                // the send surfaces wrapped in an AggregateException, whose message is what gets
                // logged.
                HttpResponseMessage responseMessage = httpClient.SendAsync(requestMessage).Result;
                responseMessage.EnsureSuccessStatusCode();

                if (responseMessage.IsSuccessStatusCode)
                {
                    responseString = responseMessage.Content.ReadAsStringAsync().Result;
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        LOGGER.Log(LoggerConstants.Level.INFO, "HTTP Post Request completed sucessfullty with response code : " + responseMessage.StatusCode.ToString());
                    }
                }
                else
                {
                    throw new Exception("Failed to get the response from the PageSense Server.");
                }
            }
            catch (Exception e)
            {
                responseString = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return responseString;
        }

        /// <summary>
        /// ProcessRequest uses this for project-setting requests. It returns the body of a 2xx
        /// response, or null after logging any failure.
        /// </summary>
        private async Task<string> GetRequestAsync<T>(ApiRequest apiRequest)
        {
            String responseString = null;
            try
            {
                System.Threading.Thread.Sleep(10000);
                HttpRequestMessage requestMessage = apiRequest.GetHttpRequest();
                LOGGER.Log(LoggerConstants.Level.INFO, "Trying to establish connection with the PageSense Server.");
                LOGGER.Log(LoggerConstants.Level.INFO, "Sending HTTP POST request for the URL - " + requestMessage.RequestUri?.ToString());
                // Only RequestUri is taken from the built message, so its headers and content are
                // not sent with this GET.
                HttpResponseMessage responseMessage = await httpClient.GetAsync(requestMessage.RequestUri);
                responseMessage.EnsureSuccessStatusCode();
                if (responseMessage.IsSuccessStatusCode)
                {
                    responseString = await responseMessage.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        LOGGER.Log(LoggerConstants.Level.INFO, "HTTP Get Request completed sucessfullty with response code : " + responseMessage.StatusCode.ToString());
                    }
                }
                else
                {
                    throw new Exception("Failed to get the response from the PageSense Server.");
                }
            }
            catch (Exception e)
            {
                responseString = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return responseString;
        }

        /// <summary>   
        /// This method is used to close the http connection and release the resources.    
        /// </summary>
        public void Close()
        {
            try
            {
                // Cancelling and disposing the shared client affects every handler instance until
                // a factory call builds a fresh one.
                httpClient.CancelPendingRequests();
                httpClient.Dispose();
            }
            catch (Exception e)
            {
                // Exceptions here, such as calling Close again on a client that is already
                // disposed, are logged instead of rethrown.
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
        }
    }
}
