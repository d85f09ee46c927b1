// Stand-in for the phone's owner and screen (the device): its commands and its printed screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Host;
using Android.Gms.Vision;
using Android.Hardware;
using Android.Locations;
using Android.Views;

namespace Device
{
    internal sealed class Commands
    {
        private const int MaxWaitMillis = 15000;
        private readonly int m_settle;

        public Commands(int settleMillis)
        {
            m_settle = settleMillis;
        }

        public void Start(string appPath, string dataFolder)
        {
            Phone.Start(appPath, dataFolder);
            Phone.WaitUntilIdle(m_settle, MaxWaitMillis);
            PrintScreen();
        }

        public void Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0];
            string problem;
            try
            {
                problem = Run(command, words, line);
            }
            catch (Exception e)
            {
                problem = "error: " + (e.InnerException ?? e).Message;
            }
            if (problem != null)
            {
                Console.WriteLine("! " + problem);
            }
            Phone.WaitUntilIdle(m_settle, MaxWaitMillis);
            PrintScreen();
        }

        private string Run(string command, string[] words, string line)
        {
            switch (command)
            {
                case "tap":
                    return OnView(new[] { command, line.Substring(command.Length).Trim() }, 2, view => Input.Tap(view));
                case "doubletap":
                    // Two taps with no pause between them, as a finger gives.
                    return OnView(new[] { command, line.Substring(command.Length).Trim() }, 2, view => Input.Tap(view) ?? Input.Tap(view));
                case "type":
                    {
                        string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                        string text = parts.Length > 2 ? parts[2] : "";
                        return OnView(parts, 2, view => Input.Type(view, text));
                    }
                case "pick":
                    {
                        // The row is the last word; the view (id name or text) may hold spaces.
                        int cut = line.TrimEnd().LastIndexOf(' ');
                        string target = cut > command.Length ? line.Substring(command.Length, cut - command.Length).Trim() : "";
                        return OnView(new[] { command, target, line.Substring(cut + 1).Trim() }, 3, view => Input.Pick(view, int.Parse(line.Substring(cut + 1).Trim())));
                    }
                case "longtap":
                    {
                        // A second word X,Y is a point on the view (view coordinates), else a row.
                        string[] point = words.Length > 2 ? words[2].Split(',') : new string[0];
                        return OnView(words, 2, view => point.Length == 2
                            ? Input.LongTap(view, null, Tuple.Create(float.Parse(point[0], CultureInfo.InvariantCulture), float.Parse(point[1], CultureInfo.InvariantCulture)))
                            : Input.LongTap(view, words.Length > 2 ? int.Parse(words[2]) : (int?)null));
                    }
                case "menu":
                    return OnUi(() => words.Length > 1 ? Menus.Select(line.Substring(line.IndexOf(' ') + 1).Trim())
                        : Menus.OpenOptionsMenu() ? null : "no menu");
                case "dialog":
                    {
                        string answer = line.Substring(command.Length).Trim();
                        return OnUi(() => ExternalApps.Current != null ? ExternalApps.Answer(answer) : Windows.Answer(answer));
                    }
                case "back":
                    return OnUi(Input.Back);
                case "screen":
                    return null;
                case "wait":
                    Thread.Sleep(int.Parse(words[1]));
                    return null;
                case "gps":
                    {
                        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        LocationManager.SetPosition(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture));
                        return null;
                    }
                case "notification":
                    return OnUi(() => words.Length > 2 && words[2] == "dismiss" ? Notifications.Dismiss(int.Parse(words[1])) : Notifications.Tap(int.Parse(words[1])));
                case "draw":
                    {
                        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        var points = parts.Skip(2).Select(p => p.Split(','))
                            .Select(p => Tuple.Create(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture))).ToList();
                        return OnView(parts, 3, view => Input.Draw(view, points));
                    }
                case "swipe":
                    return OnView(words, 3, view => Input.Swipe(view, words[2]));
                case "shake":
                    SensorManager.Shake();
                    return null;
                case "scan":
                    {
                        string barcode = line.Substring(command.Length).Trim();
                        return OnUi(() => CameraSource.See(barcode) ? null : "the camera is off");
                    }
                case "battery":
                    {
                        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        var plugged = parts.Length > 2 && parts[2] == "ac" ? Android.OS.BatteryPlugged.Ac
                            : parts.Length > 2 && parts[2] == "usb" ? Android.OS.BatteryPlugged.Usb : (Android.OS.BatteryPlugged)0;
                        Broadcasts.SetBattery(int.Parse(parts[1]), plugged);
                        return null;
                    }
                case "power":
                    Broadcasts.PressPowerButton();
                    return null;
                case "launch":
                    ActivityStack.Launch();
                    return null;
                default:
                    return "unknown command " + command;
            }
        }

        private static string OnView(string[] words, int needed, Func<View, string> action)
        {
            if (words.Length < needed)
            {
                return "missing arguments";
            }
            return OnUi(() =>
            {
                View view = Input.Find(words[1]);
                return view == null ? "no view " + words[1] + " on the screen" : action(view);
            });
        }

        /// <summary>Runs input on the phone's UI thread; an exception escaping the app is the app's crash.</summary>
        private static string OnUi(Func<string> action)
        {
            string result = null;
            Phone.RunOnUiThread(() =>
            {
                try
                {
                    result = action();
                }
                catch (Exception e)
                {
                    Phone.ReportCrash(e);
                }
            });
            return result;
        }

        private static void PrintScreen()
        {
            var lines = new List<string>();
            Phone.RunOnUiThread(() => lines = Screen());
            foreach (string line in Phone.TakeEvents())
            {
                Console.WriteLine(line);
            }
            foreach (string line in lines)
            {
                Console.WriteLine(line);
            }
            Console.WriteLine("--");
            Console.Out.Flush();
        }

        private static List<string> Screen()
        {
            var lines = new List<string>();
            Activity top = ActivityStack.Top;
            if (ExternalApps.Current != null)
            {
                lines.Add("== another app: " + ExternalApps.Current + " (back, or dialog PATH)");
            }
            else if (top == null)
            {
                lines.Add("== home screen (no activity of the app shown)");
            }
            else
            {
                lines.Add("== " + top.GetType().Name + " \"" + top.Title + "\"");
                List<string> actions = Menus.ActionBarItems();
                if (actions.Count > 0)
                {
                    lines.Add("menu: " + string.Join(" | ", actions));
                }
                lines.AddRange(ScreenText.DescribeActivity(top).Select(l => "  " + l));
            }
            if (Menus.IsOpen)
            {
                List<string> items = Menus.OpenItems();
                lines.Add("open menu:");
                lines.AddRange(items.Select((item, i) => "  [" + i + "] " + item));
            }
            if (Windows.AnyShown)
            {
                lines.AddRange(Windows.DescribeTop());
                View content = Windows.TopContent;
                if (content != null)
                {
                    lines.AddRange(ScreenText.Describe(content).Select(l => "  " + l));
                }
            }
            List<string> notifications = Notifications.Shown();
            if (notifications.Count > 0)
            {
                lines.Add("notifications:");
                lines.AddRange(notifications.Select(n => "  " + n));
            }
            return lines;
        }
    }
}
