// Stand-in for the licence server. It listens on http://localhost:<port>/ (default 5080) and
// refuses every request with 403 and a JSON { "Title", "Message" } body. It grants nothing.
using System;
using System.Net;
using System.Text;

namespace LicenseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            Console.WriteLine($"Licence server stand-in refusing every request on http://localhost:{port}/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath}: refused");
                byte[] body = Encoding.UTF8.GetBytes("{\"Title\":\"Forbidden\",\"Message\":\"This licence server stand-in refuses every request.\"}");
                context.Response.StatusCode = 403;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
