using log4net;
using System;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace SynoVel.Util
{
    class UpdateHandler
    {
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The update feed; with DORVELIX_SERVER_URL set, the one that server serves.
        /// </summary>
        internal static string FeedUrl
        {
            get
            {
                var serverUrl = Environment.GetEnvironmentVariable("DORVELIX_SERVER_URL");
                return (string.IsNullOrEmpty(serverUrl) ? "http://downloads.example" : serverUrl.TrimEnd('/')) + "/downloads/SynoVel/updates.xml";
            }
        }

        internal static void DoUpdate()
        {
            log.Info("Attempting update");

            //get the update url
            string updateUrl = UpdateUrl();
            WebClient webClient = new WebClient();
            string tempFileName = Path.GetTempFileName() + ".exe";
            webClient.DownloadFile(updateUrl, tempFileName);
            Process.Start(tempFileName);
            Environment.Exit(0);
        }

        internal static double NewestVersionAvailable()
        {
            var doc = System.Xml.Linq.XDocument.Load(FeedUrl);
            var versionElement = doc.Descendants("Settings").Descendants("NewestVersion");
            return double.Parse(doc.Element("Settings").Element("NewestVersion").Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static string UpdateUrl()
        {
            var doc = System.Xml.Linq.XDocument.Load(FeedUrl);
            var versionElement = doc.Descendants("Settings").Descendants("NewestVersion");
            return doc.Element("Settings").Element("DownloadUrl").Value;
        }


    }
}
