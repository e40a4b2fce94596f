// Stand-in for the licence server: an HttpListener on loopback that answers POST /api/activation_key
// the way UserInfoResponse reads it, and refuses every key. Start: mono LicenseServer.exe <port>
using System;
using System.Net;
using System.Text;

namespace LicenseServer
{
    public static class Program
    {
        private const string Refusal = "{\"data\":false,\"error\":\"no valid key\"}";

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            using var listener = Start(port);
            Console.WriteLine($"Licence server stand-in on http://127.0.0.1:{port}/ (refuses every key); Enter stops it.");
            Console.ReadLine();
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            listener.BeginGetContext(OnRequest, listener);
            return listener;
        }

        private static void OnRequest(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            if (!listener.IsListening) return;
            var context = listener.EndGetContext(result);
            listener.BeginGetContext(OnRequest, listener);

            var request = context.Request;
            var found = request.HttpMethod == "POST" && request.Url.AbsolutePath == "/api/activation_key";
            Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} key: {request.Headers["KEYS-AI"]}");
            context.Response.StatusCode = found ? 200 : 404;
            context.Response.ContentType = "application/json";
            var body = Encoding.UTF8.GetBytes(found ? Refusal : "{}");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
