/*
 * Runs ServeHttp's Post and Get against a one-shot HttpListener on loopback and checks both what
 * goes out (method, path with query, body, token header) and how each reply becomes a
 * ServeRespone. Serve flattens a reply to "code|message|entity keys" so each test compares one
 * string. Values are sent as JSON strings. A 500 reply becomes 500 with 网络链接出错 even when its body
 * is an envelope. A 404 reply with an envelope keeps its own code and message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using valrarex.Serves;
using Xunit;

namespace valrarex.Tests
{
    /// <summary>
    /// Every call to the server goes through ServeHttp.Post/Get and its envelope rules.
    /// </summary>
    public class ServeHttpTests
    {
        /// <summary>
        /// Written by the server task and read by the test after Serve returns, so each test sees
        /// only the last request it made.
        /// </summary>
        private string requestLine;
        private string requestBody;
        private string requestToken;

        /// <summary>Answers one request on a loopback port with the given status and body.</summary>
        private string Serve(int status, string body, Func<string, Models.ServeRespone> call)
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped at once so
            // HttpListener can take that port for its prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/api/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // GetContext blocks until the request arrives, so the server side runs on a pool
                // thread while call runs on the test thread.
                Task server = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    requestLine = ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery;
                    requestToken = ctx.Request.Headers["X-auth-token"];
                    using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) requestBody = r.ReadToEnd();
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.StatusCode = status;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                });
                Models.ServeRespone sr = call(prefix);
                // Waits up to five seconds for the server task so the captured request fields are
                // set before the test asserts on them.
                server.Wait(5000);
                // For a dictionary entity only its keys are joined, so {"number":"7"} gives
                // "number"; any other entity goes through Convert.ToString, so a null entity
                // leaves the tail empty.
                return sr.Status_Code + "|" + sr.Message + "|" + (sr.Entity is Dictionary<string, object> d ? string.Join(",", d.Keys) : Convert.ToString(sr.Entity));
            }
        }

        [Fact]
        public void PostSendsJsonStringsAndReadsTheEnvelope()
        {
            // files_list looks like an array but is a plain string value, so it must arrive as a
            // quoted JSON string.
            var args = new Dictionary<string, string> { { "name", "新建 文件夹" }, { "files_list", "[\"12\"]" } };
            string result = Serve(200, "{\"status_code\":200,\"message\":\"操作成功\",\"entity\":{\"number\":\"7\"}}",
                url => new ServeHttp().Post(url + "rename", new Dictionary<string, string> { { "X-auth-token", "a b" } }, args));

            Assert.Equal("200|操作成功|number", result);
            Assert.Equal("POST /api/rename", requestLine);
            Assert.Equal("{\"name\":\"新建 文件夹\",\"files_list\":\"[\\\"12\\\"]\"}", requestBody);
            // The header value "a b" arrives as "a+b", so header values are form-encoded before
            // sending.
            Assert.Equal("a+b", requestToken);
        }

        [Fact]
        public void PostTurnsAnHttpErrorIntoNetworkError()
        {
            // The body is a well-formed envelope, yet the 500 status wins: the code becomes 500,
            // the message 网络链接出错 and the entity empty.
            string result = Serve(500, "{\"status_code\":\"4011\",\"message\":\"x\",\"entity\":null}",
                url => new ServeHttp().Post(url + "rename", new Dictionary<string, string>(), new Dictionary<string, string>()));
            Assert.Equal("500|网络链接出错|", result);
        }

        [Fact]
        public void GetBuildsTheQueryAndKeepsTheCodeOfAJsonErrorBody()
        {
            // The null searchName is dropped from the query and the rest keep their order, giving
            // ?is_rec=false&offset=0.
            var args = new Dictionary<string, string> { { "is_rec", "false" }, { "searchName", null }, { "offset", "0" } };
            // Under a 404 status the JSON body is still read, so its string code "410" comes out
            // as 410 with its message and entity.
            string result = Serve(404, "{\"status_code\":\"410\",\"message\":\"文件夹不存在\",\"entity\":{\"total\":0}}",
                url => new ServeHttp().Get(url + "folder/content/9", new Dictionary<string, string>(), args));

            Assert.Equal("410|文件夹不存在|total", result);
            Assert.Equal("GET /api/folder/content/9?is_rec=false&offset=0", requestLine);
        }

        [Fact]
        public void GetTurnsABodyThatIsNotAnEnvelopeIntoNetworkError()
        {
            // A body that is not JSON is treated as a network failure even under 200.
            Assert.Equal("500|网络链接出错|", Serve(200, "<html>busy</html>",
                url => new ServeHttp().Get(url + "info", new Dictionary<string, string>(), new Dictionary<string, string>())));
            // An envelope with a null message is also rejected despite status 200.
            Assert.Equal("500|网络链接出错|", Serve(200, "{\"status_code\":\"200\",\"message\":null,\"entity\":1}",
                url => new ServeHttp().Get(url + "info", new Dictionary<string, string>(), new Dictionary<string, string>())));
            // requestLine comes from the second call; with no arguments the path still ends in a
            // bare "?".
            Assert.Equal("GET /api/info?", requestLine);
        }
    }
}
