// Stand-in for the two remote services the clients of 002/005/009 call, which can't be had here:
// the XiServices SOAP router (namespace http://allelio.com/webservices/, any path) and the Tix server
// (/TixService/TixService.asmx, namespace http://tix.allelio.example/). One HttpListener on 127.0.0.1;
// requests and replies are read and written with the product's own message classes (Security.exe).
//   mono Servers.exe --port N [--client ID CERTFILE]... [--key P12FILE PASSWORD]
// --client: a client certificate, by the id the authenticated requests and the Tix requests name;
// --key:    the service's own key and certificate (signs SignRequests and the Tix replies).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

using AlleLio.Cryptography;

namespace Servers
{
    public class Server
    {
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly HttpListener listener = new HttpListener();
        private Thread thread;
        private int requests;
        private volatile string lastRequest;
        private volatile string lastAnswer;

        public readonly Router Router;
        public readonly TixServer Tix;

        public Server(int port, IDictionary<string, Certificate> clients, X509Certificate2 key)
        {
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.Router = new Router(clients, key);
            this.Tix = new TixServer(clients, key);
        }

        /// <summary>Number of SOAP requests received so far.</summary>
        public int Requests
        {
            get { return this.requests; }
        }

        /// <summary>The argument of the last SOAP call, as received (the request XML of a router call).</summary>
        public string LastRequest
        {
            get { return this.lastRequest; }
        }

        /// <summary>The result of the last SOAP call, as sent (base64 for the Tix server).</summary>
        public string LastAnswer
        {
            get { return this.lastAnswer; }
        }

        public void Start()
        {
            this.listener.Start();
            this.thread = new Thread(this.Listen);
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return; // listener closed
                }
                ThreadPool.QueueUserWorkItem(c => this.Handle((HttpListenerContext)c), context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Interlocked.Increment(ref this.requests);
            string operation = null;
            string ns = null;
            try
            {
                XmlDocument envelope = new XmlDocument();
                envelope.Load(context.Request.InputStream);
                XmlNamespaceManager nsm = new XmlNamespaceManager(envelope.NameTable);
                nsm.AddNamespace("soap", SoapNamespace);
                XmlElement call = envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", nsm) as XmlElement;
                if (call == null)
                    throw new InvalidOperationException("Die Anfrage enthält keinen SOAP-Aufruf.");
                operation = call.LocalName;
                ns = call.NamespaceURI;
                XmlElement parameter = call.SelectSingleNode("*") as XmlElement;
                string argument = parameter == null ? null : parameter.InnerText;
                this.lastRequest = argument;

                string result;
                if (ns == TixServer.Namespace
                    && string.Equals(context.Request.Url.AbsolutePath, "/TixService/TixService.asmx", StringComparison.OrdinalIgnoreCase))
                {
                    result = Convert.ToBase64String(this.Tix.Handle(operation, Convert.FromBase64String(argument ?? "")));
                }
                else if (ns == Router.Namespace)
                {
                    result = this.Router.Handle(operation, argument);
                }
                else
                {
                    throw new InvalidOperationException("Unbekannte Operation " + ns + operation + " unter " + context.Request.Url.AbsolutePath);
                }
                this.lastAnswer = result;
                StringBuilder body = new StringBuilder();
                body.Append("<").Append(operation).Append("Response xmlns=\"").Append(ns).Append("\">");
                if (result != null)
                    body.Append("<").Append(operation).Append("Result>").Append(Escape(result)).Append("</").Append(operation).Append("Result>");
                body.Append("</").Append(operation).Append("Response>");
                this.Reply(context, 200, body.ToString());
            }
            catch (Exception e)
            {
                string fault = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>"
                    + Escape(e.GetType().FullName + ": " + e.Message) + "</faultstring><detail /></soap:Fault>";
                try
                {
                    this.Reply(context, 500, fault);
                }
                catch (Exception)
                {
                    // the client has gone
                }
            }
        }

        private void Reply(HttpListenerContext context, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\""
                + SoapNamespace + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text).Replace("\r", "&#xD;");
        }

        public static int Main(string[] args)
        {
            int port = 0;
            Dictionary<string, Certificate> clients = new Dictionary<string, Certificate>();
            X509Certificate2 key = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else if (args[i] == "--client" && i + 2 < args.Length)
                {
                    clients[args[i + 1]] = new Certificate(args[i + 2]);
                    i += 2;
                }
                else if (args[i] == "--key" && i + 2 < args.Length)
                {
                    key = new X509Certificate2(args[i + 1], args[i + 2], X509KeyStorageFlags.Exportable);
                    i += 2;
                }
                else
                {
                    Console.Error.WriteLine("usage: Servers.exe --port N [--client ID CERTFILE]... [--key P12FILE PASSWORD]");
                    return 2;
                }
            }
            if (port == 0)
            {
                Console.Error.WriteLine("usage: Servers.exe --port N [--client ID CERTFILE]... [--key P12FILE PASSWORD]");
                return 2;
            }
            Server server = new Server(port, clients, key);
            server.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/ (XiServices router: any path; Tix server: /TixService/TixService.asmx)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
