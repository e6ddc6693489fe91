using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecoverySetup.Tests
{
    /// <summary>
    /// One request as the local listener received it.
    /// </summary>
    internal sealed class Recorded
    {
        public string PathAndQuery;
        public string ContentType;
        public NameValueCollection Headers;
        public byte[] Body;
        public string Text => Encoding.UTF8.GetString(Body);
    }

    /// <summary>
    /// A local HttpListener on 127.0.0.1 standing in for the vendor's servers. The code's fixed
    /// addresses reach it through WebRequest.RegisterPrefix; each test sets the reply.
    /// </summary>
    internal static class TestServer
    {
        public static readonly string BaseUrl;
        public static readonly List<Recorded> Requests = new List<Recorded>();
        static Func<Recorded, Tuple<int, string>> reply;

        static TestServer()
        {
            // Every routed address shares this one host, and some callers never close their
            // responses: the default two connections per host would soon all be held.
            ServicePointManager.DefaultConnectionLimit = 1000;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(() => { while (true) Serve(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        static void Serve(HttpListenerContext context)
        {
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            var request = new Recorded
            {
                PathAndQuery = context.Request.RawUrl,
                ContentType = context.Request.ContentType,
                Headers = context.Request.Headers,
                Body = body.ToArray()
            };
            Tuple<int, string> answer;
            lock (Requests)
            {
                Requests.Add(request);
                answer = reply(request);
            }
            var bytes = Encoding.UTF8.GetBytes(answer.Item2);
            context.Response.StatusCode = answer.Item1;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Clears the recorded requests and answers every later one with the given reply.
        /// </summary>
        public static void Answer(Func<Recorded, Tuple<int, string>> answer)
        {
            lock (Requests)
            {
                Requests.Clear();
                reply = answer;
            }
        }

        public static void Answer(int status, string body) => Answer(r => Tuple.Create(status, body));

        /// <summary>
        /// Sends requests for a fixed address of the code to this listener, keeping path and query.
        /// </summary>
        public static void Route(params string[] prefixes)
        {
            foreach (var prefix in prefixes) WebRequest.RegisterPrefix(prefix, Creator.Instance);
        }

        sealed class Creator : IWebRequestCreate
        {
            public static readonly Creator Instance = new Creator();
            public WebRequest Create(Uri uri) => WebRequest.CreateDefault(new Uri(BaseUrl + uri.PathAndQuery.TrimStart('/')));
        }
    }
}
