// Stand-in for the AutoUpdater.NET library (namespace AutoUpdaterDotNET), which no package registry serves here.
// Only the members the program calls are given. The update check is real: the XML at appCast
// (<item><version>…</version><url>…</url></item>) is downloaded in the background, and when its version is newer
// than the running program's the user is asked on the UI thread whether to download it.
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        public enum RemindLaterFormat
        {
            Minutes,
            Hours,
            Days
        }

        public static void Start(string appCast, bool remindLater, int remindLaterAt, RemindLaterFormat format)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            Version current = Assembly.GetEntryAssembly().GetName().Version;
            TimeSpan remindAfter = format == RemindLaterFormat.Minutes ? TimeSpan.FromMinutes(remindLaterAt)
                                 : format == RemindLaterFormat.Hours ? TimeSpan.FromHours(remindLaterAt)
                                 : TimeSpan.FromDays(remindLaterAt);
            Task.Run(() =>
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    using (WebClient client = new WebClient())
                    {
                        doc.LoadXml(client.DownloadString(appCast));
                    }
                    Version version = new Version(doc.SelectSingleNode("//item/version").InnerText.Trim());
                    string url = doc.SelectSingleNode("//item/url").InnerText.Trim();
                    if (version > current)
                    {
                        dispatcher.BeginInvoke(new Action(() => Ask(version, url, remindLater, remindAfter)));
                    }
                }
                catch (Exception)
                {
                    // 取得できない、またはXMLが正しくないときは何もせず起動を続ける
                }
            });
        }

        // 新しいバージョンをダウンロードするか確認する
        private static void Ask(Version version, string url, bool remindLater, TimeSpan remindAfter)
        {
            MessageBoxResult result = MessageBox.Show(
                "新しいバージョン(" + version + ")が公開されています。ダウンロードしますか?",
                "アップデート",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                Process.Start(url);
            }
            else if (remindLater)
            {
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = remindAfter;
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    Ask(version, url, remindLater, remindAfter);
                };
                timer.Start();
            }
        }
    }
}
