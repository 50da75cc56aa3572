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
            var doc = System.Xml.Linq.XDocument.Load("http://downloads.example/downloads/SynoVel/updates.xml");
            var versionElement = doc.Descendants("Settings").Descendants("NewestVersion");
            return double.Parse(doc.Element("Settings").Element("NewestVersion").Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static string UpdateUrl()
        {
            var doc = System.Xml.Linq.XDocument.Load("http://downloads.example/downloads/SynoVel/updates.xml");
            var versionElement = doc.Descendants("Settings").Descendants("NewestVersion");
            return doc.Element("Settings").Element("DownloadUrl").Value;
        }


    }
}
