// Stand-ins for the outside services that the parts call: CrowdWisdom (SOAP 1.1 at /crowdwisdom),
// FreeStone (REST under /freestone/) and PayPal (REST under /paypal/), served on 127.0.0.1 with
// state in memory. Not the real services: only the calls that the project makes.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace OutsideServices
{
    /// <summary>What one request gets back.</summary>
    public class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public string Body = string.Empty;

        public Reply(int status, string body, string contentType = "application/json")
        {
            Status = status;
            Body = body ?? string.Empty;
            ContentType = contentType;
        }
    }

    public class OutsideServicesHost : IDisposable
    {
        private readonly HttpListener m_oListener = new HttpListener();

        public CrowdWisdomService CrowdWisdom { get; } = new CrowdWisdomService();

        public FreeStoneService FreeStone { get; } = new FreeStoneService();

        public PayPalService PayPal { get; } = new PayPalService();

        public string BaseUrl { get; }

        public OutsideServicesHost(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            m_oListener.Prefixes.Add(BaseUrl + "/");
        }

        public OutsideServicesHost Start()
        {
            m_oListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
        }

        private void Serve()
        {
            while (m_oListener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_oListener.GetContext(); }
                catch (Exception) { return; }
                Reply reply;
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                    if (path.Equals("/crowdwisdom", StringComparison.OrdinalIgnoreCase))
                        reply = CrowdWisdom.Handle(body);
                    else if (path.StartsWith("/freestone/", StringComparison.OrdinalIgnoreCase))
                        reply = FreeStone.Handle(context.Request.HttpMethod, path.Substring("/freestone/".Length), context.Request.Headers["Authorization"], body,
                            context.Request.ContentType?.StartsWith("application/x-www-form-urlencoded") == true ? HttpUtility.ParseQueryString(body) : context.Request.QueryString);
                    else if (path.StartsWith("/paypal/", StringComparison.OrdinalIgnoreCase))
                        reply = PayPal.Handle(context.Request.HttpMethod, path.Substring("/paypal/".Length), context.Request.Headers["Authorization"], body, context.Request.QueryString);
                    else
                        reply = new Reply(404, "{\"message\":\"Not found\"}");
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    reply = new Reply(500, "{\"message\":" + Newtonsoft.Json.JsonConvert.ToString(ex.Message) + "}");
                }
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
                    context.Response.StatusCode = reply.Status;
                    context.Response.ContentType = reply.ContentType;
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }

        public void Dispose()
        {
            m_oListener.Close();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            using (OutsideServicesHost host = new OutsideServicesHost(port).Start())
            {
                if (args.Length > 1)
                    host.PayPal.AuthorizationLifetime = TimeSpan.FromSeconds(double.Parse(args[1]));
                Console.WriteLine("Outside services on " + host.BaseUrl + ": /crowdwisdom, /freestone/, /paypal/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
