/*
 * Checks that CookieAwareWebClient keeps the cookie from one response and sends it with the next
 * request. A local HttpListener on a background task serves exactly two requests. The first
 * response sets the cookie, and the second echoes back the Cookie header it received.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MovieSaver4;
using Xunit;

namespace Tests.MovieSaver4
{
    public class CookieAwareWebClientTests
    {
        [Fact]
        public async Task ACookieSetByOneResponseIsSentWithTheNextRequest()
        {
            // Port 0 lets the system choose a free loopback port. The TcpListener is stopped again
            // so HttpListener can bind that port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string prefix = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)port.LocalEndpoint).Port);
            port.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // The server sets the cookie on the first request and answers with the cookie it
                // gets on the second.
                Task server = Task.Run(() =>
                {
                    HttpListenerContext first = listener.GetContext();
                    first.Response.AppendHeader("Set-Cookie", "session=abc123; path=/");
                    first.Response.Close(Encoding.ASCII.GetBytes("set"), false);
                    HttpListenerContext second = listener.GetContext();
                    // A request without a Cookie header answers "none", so a lost cookie shows up
                    // as a mismatch instead of an empty body.
                    second.Response.Close(Encoding.ASCII.GetBytes(second.Request.Headers["Cookie"] ?? "none"), false);
                });

                var client = new CookieAwareWebClient();
                Assert.Equal("set", client.DownloadString(prefix + "login"));
                Assert.Equal("session=abc123", client.DownloadString(prefix + "video"));
                // Awaiting the server task surfaces any exception thrown on the server side.
                await server;
            }
        }
    }
}
