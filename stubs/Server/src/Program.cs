// Stand-in for the back-office (Connect) server the app talks to: a console program that
// listens on 127.0.0.1 on the given port (messages, files, status), on the port above it
// (the "file server" port the app probes) and, over https, on the port two above it (the
// document library), answering from the store in the given data folder.
//
//   mono AldatorServer.exe [--port 19876] [--data DATAFOLDER] [--sample SAMPLEFOLDER]
using System;
using System.IO;
using System.Threading;

namespace Aldator.ServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 19876;
            string dataFolder = Path.Combine(Path.GetTempPath(), "aldator-server");
            string sampleFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : "";
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); i++; break;
                    case "--data": dataFolder = value; i++; break;
                    case "--sample": sampleFolder = value; i++; break;
                    default:
                        Console.Error.WriteLine("Usage: AldatorServer.exe [--port N] [--data FOLDER] [--sample FOLDER]");
                        return 2;
                }
            }

            TStore store = TStore.Open(Path.GetFullPath(dataFolder), sampleFolder);
            store.PortalAddress = "127.0.0.1:" + (port + 2);
            TRequestProcessor processor = new TRequestProcessor(store, port);
            THttpServer server = new THttpServer(processor, port, TCertificate.LoadOrCreate(store.Folder));
            server.Start();
            Console.WriteLine("Connect server stand-in for company [" + store.CompanyID + "] listening on http://127.0.0.1:" + port +
                              "/ (file port " + (port + 1) + ", document library https://" + store.PortalAddress + "/), store " + store.Folder);

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
