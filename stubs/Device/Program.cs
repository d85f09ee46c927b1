// The device: a stand-in for the Android phone's owner and screen. It starts the app on the
// Android stand-in (stubs/Mono.Android), reads typed commands from standard input and prints the
// screen after each one.
//
//   mono Device.exe <app assembly> <data folder> [--settle MS]
//
// Commands: tap ID | type ID TEXT | pick ID ROW | longtap ID [ROW] | menu [ITEM] | dialog ANSWER |
// back | screen | wait MS | quit, and for the phone's hardware: gps LAT LON | shake | power (the power button) | scan TEXT |
// draw ID X,Y X,Y... | swipe ID left|right|up|down | notification N [dismiss] (tap it, or swipe it
// away) | launch (app icon).
// ID is a view's id name (as the app's Resource.Id names it) or the text it shows; rows, tabs and
// menu items are numbered from 0 as printed. A dialog is answered with a button (its text or
// positive/negative/neutral), a row number, a date, a time, or for another app a file path.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Device
{
    public static class Program
    {
        private static string s_appFolder;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono Device.exe <app assembly> <data folder> [--settle MS]");
                return 2;
            }
            string appPath = Path.GetFullPath(args[0]);
            if (!File.Exists(appPath))
            {
                Console.Error.WriteLine("no app assembly " + appPath);
                return 2;
            }
            s_appFolder = Path.GetDirectoryName(appPath);
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromAppFolder;
            int settle = 300;
            for (int i = 2; i + 1 < args.Length; i++)
            {
                if (args[i] == "--settle")
                {
                    settle = int.Parse(args[i + 1]);
                }
            }
            int code = Run(appPath, args[1], settle);
            // The app's own threads (a GPS looper, timers) would keep the process alive.
            Environment.Exit(code);
            return code;
        }

        /// <summary>The app's references (Mono.Android among them) load from the app's folder.</summary>
        private static Assembly ResolveFromAppFolder(object sender, ResolveEventArgs e)
        {
            string path = Path.Combine(s_appFolder, new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int Run(string appPath, string dataFolder, int settle)
        {
            var device = new Commands(settle);
            device.Start(appPath, dataFolder);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                device.Execute(line);
            }
            return 0;
        }
    }
}
