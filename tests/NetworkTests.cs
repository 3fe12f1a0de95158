/*
 * Tests the network side of the plugins. It covers cookies that OAuthUtilsPlugin sets, lists and
 * deletes, and reading an RSA public key into modulus and exponent. It also covers the global
 * headers of the shared NativeXHRSender, which include the session id. send is exercised against a
 * local HttpListener that echoes each request as JSON, against a TCP listener that never answers,
 * and against a port where nothing listens. The echo server checks what the request carried, and
 * the parsed result checks what the sender hands back to the app.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WLWin8Native;
using Xunit;

namespace WLWin8Native.Tests
{
    public class NetworkTests
    {
        [Fact]
        public async Task cookiesAreSetListedAndDeleted()
        {
            String url = "http://localhost/cookies/";
            // A cookie is given as JSON with name, value, domain and path, and applies to the URL
            // passed beside it.
            Assert.Equal(Status2.OK, (await OAuthUtilsPlugin.setCookie("{\"name\":\"theme\",\"value\":\"dark\",\"domain\":\"localhost\",\"path\":\"/\"}", url)).status);
            Assert.Contains(JArray.Parse(OAuthUtilsPlugin.getCookies(url)), cookie => (String)cookie["name"] == "theme" && (String)cookie["value"] == "dark");

            OAuthUtilsPlugin.deleteCookie("theme", url);
            Assert.DoesNotContain(JArray.Parse(OAuthUtilsPlugin.getCookies(url)), cookie => (String)cookie["name"] == "theme");

            // A cookie without a name must fail with ERROR and the message "result:error".
            PluginResult2 nameless = await OAuthUtilsPlugin.setCookie("{\"value\":\"dark\"}", url);
            Assert.Equal(Status2.ERROR, nameless.status);
            Assert.Equal("result:error", nameless.message);
        }

        [Fact]
        public async Task getModulusAndExponentReadsThePublicKey()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                RSAParameters key = rsa.ExportParameters(false);
                // The key goes in as base64 of an X.509 SubjectPublicKeyInfo. The answer must hold
                // the same big-endian modulus and exponent bytes that .NET exports, each
                // base64-encoded.
                JObject result = (JObject)(await OAuthUtilsPlugin.getModulusAndExponent(Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()))).message;
                Assert.Equal(Convert.ToBase64String(key.Modulus), (String)result["modulus"]);
                Assert.Equal(Convert.ToBase64String(key.Exponent), (String)result["exponent"]);
            }
        }

        [Fact]
        public void globalHeadersAreAddedRemovedAndHoldTheSessionId()
        {
            // getInstance hands out one sender, so a header added here stays for later tests
            // unless removed.
            NativeXHRSender sender = NativeXHRSender.getInstance();
            String sessionId = OAuthUtilsPlugin.getWlSessionId();
            sender.addGlobalHeader("{\"headerName\":\"X-Global\",\"headerValue\":\"g1\"}");

            JObject headers = JObject.Parse(sender.getGlobalHeaders());
            // The global headers must include X-WL-Session holding the same id that getWlSessionId
            // gives.
            Assert.Equal(sessionId, (String)headers["X-WL-Session"]);
            Assert.Equal("g1", (String)headers["X-Global"]);

            sender.removeGlobalHeader("{\"headerName\":\"X-Global\"}");
            Assert.Null(JObject.Parse(sender.getGlobalHeaders())["X-Global"]);
        }

        private static int freePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read back and then
            // released for the test to use.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Answers each request with what it received; /redirect answers 307.
        private static async Task serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContextAsync throws once the listener is closed, and returning here ends
                    // the loop so the test's await on the server completes.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                HttpListenerRequest request = context.Request;
                HttpListenerResponse response = context.Response;
                if (request.Url.AbsolutePath == "/redirect")
                {
                    response.StatusCode = 307;
                    response.RedirectLocation = "http://localhost/elsewhere";
                }
                else
                {
                    JObject echo = new JObject();
                    echo["method"] = request.HttpMethod;
                    echo["body"] = new StreamReader(request.InputStream).ReadToEnd();
                    // Echoes every request header by name, so the test can see which own, global
                    // and cookie headers arrived.
                    echo["headers"] = new JObject(request.Headers.AllKeys.Select(name => new JProperty(name, request.Headers[name])));
                    response.AppendHeader("X-Server", "echo");
                    // The HttpOnly cookie lets the test show that the sender keeps server cookies
                    // for later requests without exposing them to the app.
                    response.AppendHeader("Set-Cookie", "sid=s1; Path=/; HttpOnly");
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(echo.ToString());
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
        }

        /// <summary>
        /// Builds the options JSON that send reads: url, method, headers with X-Own plus an
        /// optional content type under the given header name, body, and timeout as milliseconds in
        /// a string. The sender's message must be JSON with status, statusText, headers,
        /// responseText and, for a redirect, wlFailureStatus.
        /// </summary>
        private static async Task<JObject> send(String url, String method, String body, String contentType, String contentTypeName = "Content-Type")
        {
            JObject options = new JObject();
            options["url"] = url;
            options["method"] = method;
            options["headers"] = new JObject { ["X-Own"] = "own" };
            if (contentType != null)
                options["headers"][contentTypeName] = contentType;
            options["body"] = body;
            options["timeout"] = "5000";
            PluginResult2 result = await NativeXHRSender.getInstance().send(options.ToString());
            Assert.Equal(Status2.OK, result.status);
            return JObject.Parse((String)result.message);
        }

        [Fact]
        public async Task sendCarriesHeadersAndCookiesAndAnswersWithTheResponse()
        {
            String root = "http://127.0.0.1:" + freePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            // The server task runs alongside the requests and ends when the listener closes in the
            // finally block.
            Task server = serve(listener);
            try
            {
                NativeXHRSender.getInstance().addGlobalHeader("{\"headerName\":\"X-Global\",\"headerValue\":\"g2\"}");
                // Sets a cookie in the sender's jar for this server's host, which must then reach
                // the server as a Cookie header.
                await OAuthUtilsPlugin.setCookie("{\"name\":\"jar\",\"value\":\"j1\",\"domain\":\"127.0.0.1\",\"path\":\"/\"}", root);

                JObject get = await send(root + "echo", "GET", null, null);
                Assert.Equal(200, (int)get["status"]);
                Assert.Equal("OK", (String)get["statusText"]);
                Assert.Equal("echo", (String)get["headers"]["X-Server"]);
                // The server's Set-Cookie header must not appear among the response headers given
                // to the app.
                Assert.Null(get["headers"]["Set-Cookie"]);
                JObject received = JObject.Parse((String)get["responseText"]);
                Assert.Equal("own", (String)received["headers"]["X-Own"]);
                Assert.Equal("g2", (String)received["headers"]["X-Global"]);
                Assert.Contains("jar=j1", (String)received["headers"]["Cookie"]);

                // The server's HttpOnly cookie stays in the jar for the next request, hidden from the app.
                Assert.DoesNotContain(JArray.Parse(OAuthUtilsPlugin.getCookies(root)), cookie => (String)cookie["name"] == "sid");
                JObject post = await send(root + "echo", "POST", "a=1", "application/x-www-form-urlencoded");
                received = JObject.Parse((String)post["responseText"]);
                Assert.Contains("sid=s1", (String)received["headers"]["Cookie"]);
                Assert.Equal("POST", (String)received["method"]);
                Assert.Equal("a=1", (String)received["body"]);
                Assert.Equal("application/x-www-form-urlencoded", (String)received["headers"]["Content-Type"]);

                // The content type is found in any casing; a request may have neither it nor a body.
                JObject lower = await send(root + "echo", "PUT", "b=2", "text/plain", "content-type");
                Assert.Equal("text/plain", (String)JObject.Parse((String)lower["responseText"])["headers"]["Content-Type"]);
                JObject bare = await send(root + "echo", "DELETE", null, null);
                received = JObject.Parse((String)bare["responseText"]);
                Assert.Equal("DELETE", (String)received["method"]);
                Assert.Null(received["headers"]["Content-Type"]);

                JObject redirect = await send(root + "redirect", "GET", null, null);
                // A 307 must not be followed; the sender reports status 222 and puts the redirect
                // target in wlFailureStatus.
                Assert.Equal(222, (int)redirect["status"]);
                Assert.Equal("http://localhost/elsewhere", (String)redirect["wlFailureStatus"]);
            }
            finally
            {
                // Removes the global header from the shared sender and closes the listener, even
                // when an assertion fails, then waits for the server loop to end.
                NativeXHRSender.getInstance().removeGlobalHeader("{\"headerName\":\"X-Global\"}");
                listener.Close();
                await server;
            }
        }

        [Fact]
        public async Task sendGivesUpAtTheRequestedTimeout()
        {
            // Takes the connection and never answers.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // The started listener accepts the connection through its backlog, but nothing
                // reads or answers, so only the 500 ms timeout can end the request.
                JObject options = new JObject { ["url"] = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/", ["method"] = "GET", ["headers"] = new JObject(), ["timeout"] = "500" };
                Task<PluginResult2> sending = NativeXHRSender.getInstance().send(options.ToString()).AsTask();
                // The send must finish before the 10-second delay, proving the timeout and not the
                // server ended it.
                Assert.Same(sending, await Task.WhenAny(sending, Task.Delay(10000)));
                Assert.Equal(Status2.ERROR, (await sending).status);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public async Task sendToAPortWhereNothingListensGivesStatusZero()
        {
            // A refused connection still comes back with status OK, which send asserts, and the
            // answer's status is 0.
            JObject answer = await send("http://127.0.0.1:" + freePort() + "/", "GET", null, null);
            Assert.Equal(0, (int)answer["status"]);
        }
    }
}
