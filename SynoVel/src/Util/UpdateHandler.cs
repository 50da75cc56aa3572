/*
 * Reads an XML update feed and installs a full update. The feed supplies the newest version number
 * and a download URL, each read by loading the feed again. DoUpdate requires an HTTPS URL,
 * downloads the file, starts it and ends the application.
 */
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
        /// The update feed, over HTTPS; with DORVELIX_SERVER_URL set, the one that server serves.
        /// </summary>
        internal static string FeedUrl
        {
            get
            {
                var serverUrl = Environment.GetEnvironmentVariable("DORVELIX_SERVER_URL");
                // The trailing slash is trimmed so a server URL given as "X/" doesn't produce a
                // double slash before the fixed feed path.
                return (string.IsNullOrEmpty(serverUrl) ? "https://downloads.example" : serverUrl.TrimEnd('/')) + "/downloads/SynoVel/updates.xml";
            }
        }

        internal static void DoUpdate()
        {
            log.Info("Attempting update");

            //get the update url
            string updateUrl = HttpsOnly(UpdateUrl());
            WebClient webClient = new WebClient();
            // The ".exe" suffix lets Process.Start run the download; the process exits right
            // after, so the installer runs with the application closed.
            string tempFileName = Path.GetTempFileName() + ".exe";
            webClient.DownloadFile(updateUrl, tempFileName);
            Process.Start(tempFileName);
            Environment.Exit(0);
        }

        internal static double NewestVersionAvailable()
        {
            var doc = System.Xml.Linq.XDocument.Load(FeedUrl);
            // Parsed with the invariant culture, so "2.5" reads as 2.5 even where the local
            // decimal separator is a comma.
            return double.Parse(doc.Element("Settings").Element("NewestVersion").Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static string UpdateUrl()
        {
            var doc = System.Xml.Linq.XDocument.Load(FeedUrl);
            return doc.Element("Settings").Element("DownloadUrl").Value;
        }

        /// <summary>
        /// An update is run, so it is fetched only over HTTPS, where the server is authenticated
        /// and the file can't be changed on the way.
        /// </summary>
        internal static string HttpsOnly(string updateUrl)
        {
            if (!updateUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The update is not served over HTTPS: " + updateUrl);
            }
            return updateUrl;
        }


    }
}
