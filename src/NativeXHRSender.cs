/*
 * Carries out HTTP requests that the JavaScript caller describes as JSON text, and returns each
 * outcome as a PluginResult2 through a Windows Runtime async operation. send parses the options on
 * a worker thread and hands them to sendRequest. sendRequest builds a fresh HttpClient for each
 * call, copies the per-request headers and then the global headers, sends the request, and packs
 * status, text and headers into JSON through buildResponseJSON. Global headers are added and
 * removed with JSON strings and kept in the process-wide HeaderRepository, so every
 * NativeXHRSender instance shares them. Every request hands its handler
 * WLCookieManager.cookieContainer.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation.Metadata;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace WLWin8Native
{
    [Windows.Foundation.Metadata.Static(typeof(WLWin8Native.IWLNativeXHRSenderStatic), 16777216u)]
    [Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
    [Windows.Foundation.Metadata.MarshalingBehavior(Windows.Foundation.Metadata.MarshalingType.Agile)]
    [Windows.Foundation.Metadata.Activatable(16777216u)]
    [Windows.Foundation.Metadata.Version(16777216u)]
    public sealed class NativeXHRSender : WLWin8Native.IWLNativeXHRSenderClass
    {
		/// <summary>
		/// Created on the first getInstance call and replaced by resetInstance; global headers live
		/// in HeaderRepository, so a reset keeps them.
		/// </summary>
		private static NativeXHRSender wlNativeXHRSender;
	
        public static NativeXHRSender getInstance()
        {
			if (wlNativeXHRSender == null)
            {
				wlNativeXHRSender = new NativeXHRSender();
			}
			return wlNativeXHRSender;
		}
	
        public static void resetInstance()
        {
            wlNativeXHRSender = new NativeXHRSender();
        }

        public void addGlobalHeader(String headerString)
        {
            // The argument is a JSON object with headerName and headerValue; setting by index
            // replaces an earlier value for the same name, so each name holds one value. A missing
            // headerName gives a null key, which the dictionary indexer rejects with an exception.
            var jsonData = JObject.Parse(headerString);
            String headerName = (String)jsonData.GetValue("headerName");
            String headerValue = (String)jsonData.GetValue("headerValue");
            HeaderRepository.getInstance().globalHeaders[headerName] = headerValue;
        }

        public void removeGlobalHeader(String headerString)
        {
            var jsonData = JObject.Parse(headerString);
            String headerName = (String)jsonData.GetValue("headerName");
            // Removing a name that is not there does nothing; names match case-sensitively.
            if(HeaderRepository.getInstance().globalHeaders.ContainsKey(headerName)) {
                HeaderRepository.getInstance().globalHeaders.Remove(headerName);
            }
        }

        public String getGlobalHeaders()
        {
            // Dictionary keys are unique, so JObject.Add never meets a duplicate here; an empty
            // repository gives the text of an empty object.
            var gblhdr = new JObject();
            foreach(KeyValuePair<string,string> entry in HeaderRepository.getInstance().globalHeaders) {
                gblhdr.Add(entry.Key, entry.Value);
            }
            return gblhdr.ToString();
        }
        /// <summary>
        /// Adds each global header unless that name already carries exactly the same value, so a
        /// header given both per request and globally with equal values goes out once; a different
        /// value is added beside the first, and the header then has two values. A value that
        /// HttpHeaders.Add cannot parse throws, and because this runs before the try in
        /// sendRequest, send turns that into an ERROR result.
        /// </summary>
        private void addGlobalHeadersToRequestHeaders(HttpRequestHeaders headers)
        {
            foreach(KeyValuePair<string,string> entry in HeaderRepository.getInstance().globalHeaders) {
                bool shouldadd = true;
                String key = entry.Key;
                String value = entry.Value;
                if (headers.Contains(key)) {
                    var keyvalues = headers.GetValues(key);
                    for (int i = 0; i < keyvalues.Count(); i++) {
                        // String.Equals compares ordinally and case-sensitively, so values that
                        // differ only in case are both sent.
                        if (keyvalues.ElementAt(i).Equals(value)){
                            shouldadd = false;
                            break;
                        }
                    }
                }
                if (shouldadd) {
                    headers.Add(key, value);
                }
            }
        }

        /// <summary>
        /// AsyncInfo.Run exposes the Task to the JavaScript caller as an IAsyncOperation. The token
        /// given to Task.Run only keeps the work from starting if it is cancelled first;
        /// sendRequest never sees it, so a request already sent runs to its end.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<WLWin8Native.PluginResult2> send(string options)
        {
            // Start Task of specific type - Task<PluginResult2>
            return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run<WLWin8Native.PluginResult2>((CancellationToken token) =>
            {
                return Task.Run<PluginResult2>(async () =>
                {
                    // Failures such as bad option JSON, a missing headers object or a non-numeric
                    // timeout end as Status2.ERROR in the catch below, so the caller gets a result
                    // instead of a faulted operation.
                    PluginResult2 status;
                    try
                    {
                        // Object is responsible to keep request options: URL, HTTP Method, Data, Headers 
                        JObject jsonRequest = JObject.Parse(options);
                        WLUtils.LOG("*****************************");
                        WLUtils.LOG("ResouceURL ->>>");
                        WLUtils.LOG((String)jsonRequest.GetValue("url"));
                        WLUtils.LOG("*****************************");
                        String response = await sendRequest(jsonRequest);
                        WLUtils.LOG("Response : ");
                        WLUtils.LOG(response);
                        // An HTTP error status such as 404, or a connection failure turned into
                        // status 0, still yields Status2.OK; the caller must read the status field
                        // inside the JSON.
                        status = new PluginResult2(Status2.OK, response);
                    }
                    catch(Exception e)
                    {
                        String message = null;
                        // Only one level is unwrapped: the message comes from the direct inner
                        // exception when there is one, otherwise from the exception itself.
                        if (e.InnerException != null)
                        {
                            message = e.InnerException.Message;
                        }
                        else
                        {
                            message = e.Message;
                        }
                        WLUtils.LOG("Exception : ");
                        WLUtils.LOG(e.Message);
                        if (e.InnerException != null)
                        {
                            WLUtils.LOG("InnerException : ");
                            WLUtils.LOG(e.InnerException.StackTrace);
                        }
                        status = new PluginResult2(Status2.ERROR, message);
                    }
                    return status;
                }, token);
            });
        }

        /// <summary>
        /// Expects method, url, headers (an object), timeout and, for non-GET methods, an optional
        /// body in jsonRequest. It returns buildResponseJSON text for any HTTP answer and for an
        /// HttpRequestException, and lets other exceptions reach send.
        /// </summary>
        private async Task<String> sendRequest(JObject jsonRequest)
        {
            var method = (String)jsonRequest.GetValue("method");

            // With AllowAutoRedirect off, redirects come back to this code, which is what lets a
            // 307 be reported below instead of followed.
            var requestHandler = new HttpClientHandler()
            {
                AllowAutoRedirect   = false,
                UseDefaultCredentials = true,
                CookieContainer = WLCookieManager.cookieContainer,
                UseCookies = true
            };
            
            var httpClient = new HttpClient(requestHandler);
            HttpRequestHeaders headers = httpClient.DefaultRequestHeaders;

            // Construct HTTP Headers: Custom WL Headers + Custom client headers, excluding Content-Type which is later used
            // to initialize the content of the https-request.
            var requestHeaders = (JObject)jsonRequest.GetValue("headers");
            String contenttype = null;
            String output = null;
            // A missing headers member gives null here, and the loop then throws; send turns that
            // into an ERROR result.
            foreach (KeyValuePair<string, JToken> pair in requestHeaders)
            {
                var key = pair.Key;
                // The value is cast to string and back, so a number or boolean header is sent as
                // its text, while an object or array value makes the cast throw.
                var value = (JToken)((String)pair.Value);
                if (key.Equals("Authorization"))
                {
                    // An empty Authorization value is dropped instead of being sent as an empty
                    // header.
                    if(!value.ToString().Equals("")){
                        // headers is of type HttpRequestHeaders so calling TryAddWithoutValidation the reason is as mentioned
                        // below. Note: .Add() API call does not work for Authorization key, we need to call TryAddWithoutValidation
                        // for HttpRequestHeaders
                        //
                        // "Add" requires "{ get; }" headers for header value, The HttpRequestHeaders class takes care
                        // of parsing and adding each value to the correct collection. If parsing fails, the "Add" method
                        // adds the string to the catch-all "InvalidValue" collection. With "TryAddWithoutValidation",
                        // the "InvalidValue" collection is never used and the value is directly added to the catch-all collection.
                        headers.TryAddWithoutValidation(key, value.ToString());
                    }
                }
                else if (key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    // Content-Type is kept aside because it belongs on the content; adding it to
                    // DefaultRequestHeaders would throw. Only non-GET requests use it.
                    contenttype = value.ToString();
                }
                else
                {
                    headers.Add(key, value.ToString());
                }
            }
            
            // Convert.ToInt32 of a null string gives 0, so a missing timeout keeps HttpClient's
            // default; a value such as 30000 gives 30 seconds. The number is also sent as a
            // timeout request header, even when it is 0 or negative.
            var timeout = Convert.ToInt32((String)jsonRequest.GetValue("timeout"));
            headers.Add("timeout", "" + timeout);
            if (timeout > 0)
            {
                httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);
            }
            
            // Global headers come after the per-request ones so that the duplicate check can see
            // values that are already set.
            addGlobalHeadersToRequestHeaders(headers); 
            
            try
            {
                HttpResponseMessage httpResponse = null;
                // Only this comparison ignores case; GET sends no body and ignores body and
                // Content-Type, while every other method string goes to HttpMethod as given.
                if (method.ToUpper().Equals("GET"))
                {
                    httpResponse = await httpClient.GetAsync(new Uri((String)jsonRequest.GetValue("url")));
                }
                else
                {
                    var dataString = (String)jsonRequest.GetValue("body");
                    // A missing body is sent as an empty string; a caller's Content-Type replaces
                    // StringContent's default text/plain, and with none the content has no
                    // Content-Type at all.
                    var content = new StringContent(dataString ?? "");
                    content.Headers.ContentType = contenttype == null ? null : MediaTypeHeaderValue.Parse(contenttype);

                    var httpRequestMessage = new HttpRequestMessage(new HttpMethod(method), new Uri((String)jsonRequest.GetValue("url")));
                    // Turning ExpectContinue off stops the client from sending Expect:
                    // 100-continue and waiting for the server before it sends the body.
                    httpRequestMessage.Headers.ExpectContinue = false;
                    httpRequestMessage.Content = content;

                    // Store and configure response
                    httpResponse = await httpClient.SendAsync(httpRequestMessage);
                }
                String responseText = await httpResponse.Content.ReadAsStringAsync();
                var responseHeaders = httpResponse.Headers;
                // A 307 becomes status 222 with statusText wl-oauth-prevent-redirect and the first
                // Location value as wlFailureStatus; other redirects such as 302 keep their own
                // status. A 307 without Location makes GetValues throw, which escapes this catch
                // and ends as an ERROR result.
                if (httpResponse.StatusCode == HttpStatusCode.TemporaryRedirect)
                {
                    String url = responseHeaders.GetValues("Location").ElementAt(0);
                    output = buildResponseJSON(222, "wl-oauth-prevent-redirect", responseText, responseHeaders, url).ToString();
                }
                else
                {
                    output = buildResponseJSON((int)httpResponse.StatusCode, httpResponse.ReasonPhrase, responseText, responseHeaders, null).ToString();
                }
                WLUtils.LOG(responseText);
            }
            catch (HttpRequestException we)
            {
                WLUtils.LOG("\nException Caught!");
                WLUtils.LOG("Message :{0} ", we);

                String exceptionMessage = null;
                if (we.InnerException != null)
                {
                    exceptionMessage = we.InnerException.Message;
                }
                output = buildResponseJSON(0, we.Message, "", null, exceptionMessage).ToString();
            }
            // Disposal runs only when no exception has left the code above.
            requestHandler.Dispose();
            httpClient.Dispose();
            
            return output;
        }

        /// <summary>
        /// wlFailureStatus is added only when non-null. Only the first value of each header is
        /// kept, and only httpResponse.Headers is passed, so content headers such as Content-Type
        /// are not in the result.
        /// </summary>
        private JObject buildResponseJSON(Int32 statusCode,String statusText,String responseText, HttpResponseHeaders responseHeaders,String wlFailureStatus)
        {
            var jsonObject = new JObject();
            var headers = new JObject();
            jsonObject.Add("status",statusCode);
            jsonObject.Add("statusText",statusText);
            jsonObject.Add("responseText",responseText);
            
            // Populate headers object, skipping Set-Cookie headers (cookies were already stored in request)
            if (responseHeaders != null)
            {
                for(int i = 0; i < responseHeaders.ToArray().Length; i++) {
                    var keyValue = responseHeaders.ElementAt(i);
                    var key = keyValue.Key;
                    // The test is a case-insensitive substring match on the lowered name.
                    if (!key.ToLower().Contains("set-cookie"))
                    {
                        headers.Add(key, keyValue.Value.ElementAt(0));
                    }
                }
            }
            jsonObject.Add("headers",headers);
            
            if(wlFailureStatus!=null){
                jsonObject.Add("wlFailureStatus",wlFailureStatus);
            }
            return jsonObject;
        }
    }

    /// <summary>
    /// Holds the global headers for the whole process in one lazily created instance; the private
    /// constructor leaves getInstance as the only way to reach it.
    /// </summary>
    internal class HeaderRepository
    {
        /// <summary>
        /// The default comparer is case-sensitive, so names differing only in case are separate
        /// entries, while HttpRequestHeaders files both under one name with two values.
        /// </summary>
        internal Dictionary<String,String> globalHeaders;
		
        private HeaderRepository()
        {
            globalHeaders = new Dictionary<String,String>();
        }
		private static HeaderRepository headerRepository;

		public static HeaderRepository getInstance()
		{
			if (headerRepository == null) {
				headerRepository = new HeaderRepository();
			}
			return headerRepository;
		}
    }
}
