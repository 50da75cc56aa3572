/*
 * Stages and applies an in-place update. DownloadAutoUpdate fetches a zip from the URL in the
 * shared update feed and extracts it into a ".update" folder beside the executable.
 * DoUpdateWhenClosingApplication then starts a hidden command that copies that folder over the
 * executable directory. The folder's existence is the only signal that an update is waiting.
 */
using log4net;
using System;
using System.Linq;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using System.IO.Compression;
using log4net.Config;

namespace SynoVel.Util
{
    class UpdateHandlerAuto
    {
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        internal static void DownloadAutoUpdate()
        {
            //Delete all files in update-folder
            DeleteUpdateFolder();


            //get the update url
            string updateUrl = UpdateHandler.HttpsOnly(UpdateUrl());
            WebClient webClient = new WebClient();

            string tempFileName = Path.GetTempFileName() + ".zip";
            log.Info("Downloading file " + updateUrl + " to " + tempFileName);
            webClient.DownloadFile(updateUrl, tempFileName);
            
            string updateDirectoryPath = GetUpdateDirectoryPath();
            if(!Directory.Exists(updateDirectoryPath))
            {
                Directory.CreateDirectory(updateDirectoryPath);
            }

            log.Info("Extracting  " + tempFileName + " to " + updateDirectoryPath);
            // ZipFile.ExtractToDirectory throws if a target file already exists, which is why the
            // folder is cleared first; if that deletion fails or is refused, extraction can fail
            // here.
            ZipFile.ExtractToDirectory(tempFileName, updateDirectoryPath);

            log.Info("Deleting  " + tempFileName);
            File.Delete(tempFileName);
        }

        internal static void DeleteUpdateFolder()
        {
            // Deletion is only attempted when SynoVelUtil reports the executable running from the
            // AppData folder; failures are logged, not thrown.
            if(SynoVelUtil.ApplicationRunningInAppDataFolder())
            {
                try
                {
                    if (Directory.Exists(GetUpdateDirectoryPath()))
                    {
                        log.Info("Deleting .update folder: " + GetUpdateDirectoryPath());
                        Directory.Delete(GetUpdateDirectoryPath(), true);
                    }
                }
                catch(Exception ex)
                {
                    log.Info("Unable to delete " + GetUpdateDirectoryPath() + " folder ", ex);
                }
            }
            else
            {
                log.Warn("Tried to Delete .updates in folder " + SynoVelUtil.GetExeDirectory() + ". Not allowed since it is not in the AppData folder.");
            }
        }

        private static string GetUpdateDirectoryPath()
        {
            // The folder sits directly below the executable's directory, which is what lets the
            // copy command use "..\" as its target.
            return SynoVelUtil.PathCombine(SynoVelUtil.GetExeDirectory(), ".update");
        }

        internal static double NewestAutoUpdateVersionAvailable()
        {
            var doc = System.Xml.Linq.XDocument.Load(UpdateHandler.FeedUrl);
            return double.Parse(doc.Element("Settings").Element("NewestAutoUpdateVersion").Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string UpdateUrl()
        {
            var doc = System.Xml.Linq.XDocument.Load(UpdateHandler.FeedUrl);
            return doc.Element("Settings").Element("AutoUpdateDownloadUrl").Value;
        }

        public static void DoUpdateWhenClosingApplication()
        {
            try
            {
                if (Directory.Exists(GetUpdateDirectoryPath()))
                {
                    log.Info("Copying files from " + GetUpdateDirectoryPath() + " to " + SynoVelUtil.GetExeDirectory() + " after Application quits");

                    Process p = new Process();
                    ProcessStartInfo ps = new ProcessStartInfo();
                    ps.WindowStyle = ProcessWindowStyle.Hidden;
                    ps.FileName = "cmd.exe";
                    // timeout waits one second so the closing application can release its files.
                    // xcopy then copies the working directory (.update) to its parent with these
                    // switches: /Y overwrites without asking, /R overwrites read-only files, /E
                    // includes subfolders, /H includes hidden and system files, /K keeps
                    // attributes. Its output goes to AutoUpdate.log under LocalAppData. The
                    // process is started and not waited for.
                    ps.Arguments = "/C timeout /t 1 && xcopy . ..\\ /Y /R /E /H /K > \"" + SynoVelUtil.PathCombine(Environment.GetEnvironmentVariable("LocalAppData"), "SynoVel", "AutoUpdate.log") + "\"";
                    ps.WorkingDirectory = GetUpdateDirectoryPath();

                    p.StartInfo = ps;
                    p.Start();
                }
            }
            catch(Exception ex)
            {
                log.Warn("Error executing DoUpdateWhenClosingApplication()", ex);
            }        
        }
    }
}
