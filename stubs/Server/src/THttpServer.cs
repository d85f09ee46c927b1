// Stand-in for the back-office server's HTTP front: routes /request, /sendfile, /file,
// /status, /PANIC, /getserveraddress, /datetime and the document-library handlers to the
// request processor, and sends every answer with Content-Length and X-Connect-ServerTime
// (the app counts a reply without that header as not coming from a Connect server). The
// document library is also served over https on the port two above the message port.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Aldator.ServerStandIn
{
    public class THttpServer
    {
        private readonly TRequestProcessor m_processor;
        private readonly HttpListener m_listener = new HttpListener();
        private readonly HttpListener m_secureListener;
        private readonly int m_port;

        public THttpServer(TRequestProcessor aProcessor, int aPort, X509Certificate2 aCertificate)
        {
            m_processor = aProcessor;
            m_port = aPort;
            m_listener.Prefixes.Add("http://127.0.0.1:" + aPort + "/");
            m_listener.Prefixes.Add("http://127.0.0.1:" + (aPort + 1) + "/");
            m_secureListener = Mono.Security.Interface.MonoTlsProviderFactory.CreateHttpListener(aCertificate);
            m_secureListener.Prefixes.Add("https://127.0.0.1:" + (aPort + 2) + "/");
        }

        public void Start()
        {
            foreach (HttpListener listener in new[] { m_listener, m_secureListener })
            {
                listener.Start();
                HttpListener started = listener;
                new Thread(() => Listen(started)) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            m_listener.Stop();
            m_secureListener.Stop();
        }

        private void Listen(HttpListener aListener)
        {
            while (aListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = aListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(o => Handle(context));
            }
        }

        private void Handle(HttpListenerContext aContext)
        {
            HttpListenerRequest request = aContext.Request;
            THttpAnswer answer;
            try
            {
                byte[] body = ReadBody(request);
                string path = request.Url.AbsolutePath.TrimEnd('/').ToLower();
                NameValueCollection query = request.QueryString;
                switch (path)
                {
                    case "/request":
                        answer = m_processor.ProcessMessage(body, request.Url.Port == m_port + 1);
                        break;
                    case "/sendfile":
                        answer = m_processor.ReceiveFile(query, body);
                        break;
                    case "/file":
                        answer = m_processor.SendFile(query);
                        break;
                    case "/status":
                    case "":
                        answer = m_processor.Status(request.Url.Port);
                        break;
                    case "/panic":
                        answer = m_processor.Panic(query);
                        break;
                    case "/getserveraddress":
                        answer = m_processor.GetServerAddress(query);
                        break;
                    case "/datetime":
                        answer = THttpAnswer.Text(TConnectReply.FormatDT(DateTime.Now));
                        break;
                    case "/documentlibraryhandler.ashx":
                        answer = m_processor.DocumentLibrary(query, request.Headers["Authorization"]);
                        break;
                    case "/handlers/public/filerequesthandler.ashx":
                        answer = m_processor.PortalFile(query, request.Headers["Authorization"]);
                        break;
                    default:
                        answer = THttpAnswer.Status(404, "Not found: " + request.Url.AbsolutePath);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss") + "] " + request.Url + " failed: " + ex);
                answer = THttpAnswer.Status(500, ex.Message);
            }
            Send(aContext.Response, answer);
        }

        private static byte[] ReadBody(HttpListenerRequest aRequest)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                aRequest.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static void Send(HttpListenerResponse aResponse, THttpAnswer aAnswer)
        {
            try
            {
                aResponse.StatusCode = aAnswer.StatusCode;
                aResponse.ContentType = aAnswer.ContentType;
                aResponse.Headers.Add("X-Connect-ServerTime", TConnectReply.FormatDT(DateTime.Now));
                if (aAnswer.FileName != null)
                {
                    aResponse.Headers.Add("x-connect-file-name", aAnswer.FileName);
                }
                aResponse.ContentLength64 = aAnswer.Body.Length;
                aResponse.OutputStream.Write(aAnswer.Body, 0, aAnswer.Body.Length);
                aResponse.OutputStream.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Sending an answer failed: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// What goes back over HTTP: status, body bytes and an optional original file name.
    /// </summary>
    public class THttpAnswer
    {
        public int StatusCode = 200;
        public string ContentType = "text/xml";
        public byte[] Body;
        public string FileName;

        /// <summary>
        /// The app decodes every body as Windows-1252.
        /// </summary>
        public static readonly Encoding BodyEncoding = Encoding.GetEncoding(1252);

        public static THttpAnswer Xml(string aText)
        {
            return new THttpAnswer { Body = BodyEncoding.GetBytes(aText) };
        }

        public static THttpAnswer Text(string aText)
        {
            return new THttpAnswer { ContentType = "text/plain", Body = BodyEncoding.GetBytes(aText) };
        }

        public static THttpAnswer Html(string aText)
        {
            return new THttpAnswer { ContentType = "text/html", Body = BodyEncoding.GetBytes(aText) };
        }

        public static THttpAnswer Bytes(byte[] aBody, string aFileName)
        {
            return new THttpAnswer { ContentType = "application/octet-stream", Body = aBody, FileName = aFileName };
        }

        public static THttpAnswer Status(int aCode, string aText)
        {
            return new THttpAnswer { StatusCode = aCode, ContentType = "text/plain", Body = BodyEncoding.GetBytes(aText) };
        }
    }
}
