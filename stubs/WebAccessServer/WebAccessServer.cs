// Stand-in for the maker's web-access server: its ConnectorIntegrationService SOAP endpoint, served by HttpListener.
namespace Obnevio.WebAccessServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using System.Threading;
    using System.Web.Services.Protocols;
    using System.Xml;
    using System.Xml.Serialization;
    using Obnevio.WebAccess.ClientLib.WebAccess;

    /// <summary>
    /// Answers on http://127.0.0.1:port/ (any path) each SOAP 1.1 call whose SOAPAction names an
    /// operation of ConnectorIntegrationService (document/literal, wrapped), one call at a time.
    /// Bodies are read and written with the XmlSerializer mappings the generated client makes from
    /// the same methods, so the wire shapes are the client's own. The sign-in is kept in the
    /// "WASession" cookie; a refused call answers a SOAP fault (HTTP 500).
    /// </summary>
    public class WebAccessServer : IDisposable
    {
        public const string Ns = "http://www.obnevio.com/webservices/webaccess8/";
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Cookie = "WASession";
        private static readonly Dictionary<string, XmlSerializer[]> serializers = new Dictionary<string, XmlSerializer[]>();
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, SignedIn> sessions = new Dictionary<string, SignedIn>();
        private volatile bool stopped;

        public WebAccessServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (stopped)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string name = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
            name = name.StartsWith(Ns) ? name.Substring(Ns.Length) : name;
            string token = context.Request.Cookies[Cookie]?.Value;
            var operations = new Operations(sessions, string.IsNullOrEmpty(token) ? null : token);
            byte[] body;
            try
            {
                MethodInfo method = typeof(ConnectorIntegrationService).GetMethod(name);
                MethodInfo handler = typeof(Operations).GetMethod(name);
                if (method?.GetCustomAttribute<SoapDocumentMethodAttribute>() == null || handler == null)
                    throw new InvalidOperationException("Unknown operation: " + name);
                XmlSerializer[] pair = Serializers(method);
                object[] args;
                using (XmlReader reader = XmlReader.Create(context.Request.InputStream))
                {
                    reader.ReadToFollowing("Body", SoapNs);
                    reader.ReadStartElement();
                    reader.MoveToContent();
                    args = (object[])pair[0].Deserialize(reader);
                }
                object result;
                try
                {
                    result = handler.Invoke(operations, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                body = Envelope(w => pair[1].Serialize(w, method.ReturnType == typeof(void) ? new object[0] : new[] { result }));
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                body = Envelope(w =>
                {
                    w.WriteStartElement("soap", "Fault", SoapNs);
                    w.WriteElementString("faultcode", "soap:Server");
                    w.WriteElementString("faultstring", "Server was unable to process request. ---> " + e.Message + " ---> " + e.GetType().FullName);
                    w.WriteEndElement();
                });
            }
            if (operations.Token != token)
                context.Response.AppendCookie(new Cookie(Cookie, operations.Token ?? "", "/"));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>The request and response serializers of an operation, made as the client makes them.</summary>
        private static XmlSerializer[] Serializers(MethodInfo method)
        {
            lock (serializers)
            {
                if (!serializers.TryGetValue(method.Name, out XmlSerializer[] pair))
                {
                    var importer = new XmlReflectionImporter(Ns);
                    importer.IncludeTypes(typeof(ConnectorIntegrationService));
                    XmlReflectionMember[] input = method.GetParameters().Select(p => Member(p.Name, p.ParameterType, p)).ToArray();
                    XmlReflectionMember[] output = method.ReturnType == typeof(void) ? new XmlReflectionMember[0]
                        : new[] { Member(method.Name + "Result", method.ReturnType, method.ReturnTypeCustomAttributes) };
                    // One mapping per call: Mono refuses two mappings without members (Logout) in one call.
                    serializers[method.Name] = pair = new[]
                    {
                        XmlSerializer.FromMappings(new XmlMapping[] { importer.ImportMembersMapping(method.Name, Ns, input, true) })[0],
                        XmlSerializer.FromMappings(new XmlMapping[] { importer.ImportMembersMapping(method.Name + "Response", Ns, output, true) })[0]
                    };
                }
                return pair;
            }
        }

        private static XmlReflectionMember Member(string name, Type type, ICustomAttributeProvider attributes)
        {
            return new XmlReflectionMember { MemberName = name, MemberType = type, XmlAttributes = new XmlAttributes(attributes) };
        }

        private static byte[] Envelope(Action<XmlWriter> content)
        {
            var stream = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                content(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return stream.ToArray();
        }

        public void Dispose()
        {
            stopped = true;
            listener.Close();
            foreach (SignedIn s in sessions.Values)
                s.Session.Dispose();
        }
    }
}
