using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Api;
using DorvelixPublicCommon.Connector;
using log4net;
using log4net.Appender;
using SynoVel.Config;
using static DorvelixPublicCommon.PublicCommonConst;

namespace SynoVel.Util
{
    static class SynoVelUtil
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        /// <summary>
        /// Runs the action on the UI thread: at once when called there, otherwise queued on the
        /// dispatcher.
        /// </summary>
        public static void RunTaskInDispachThread(Action action)
        {
            var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Runs the action on a background thread; an exception it lets through is logged.
        /// </summary>
        public static void RunTask(Action action)
        {
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    log.Error("Background task failed", ex);
                }
            });
        }

        /// <summary>
        /// The environment named on the command line ("localhost", "dev", "new", else "prod").
        /// </summary>
        public static DorvelixEnvironment GetCurrentEnvironment()
        {
            return (DorvelixEnvironment)Enum.Parse(typeof(DorvelixEnvironment), SynoVelConfig.Environment, true);
        }

        public static string GetCurrentEnvironmentBaseUrl()
        {
            return EnvToHost(GetCurrentEnvironment());
        }

        public static SolidColorBrush GetColorBrush(string color)
        {
            return (SolidColorBrush)new BrushConverter().ConvertFrom(color);
        }

        /// <summary>
        /// When the exception says that the login token is invalid or that no user is logged in,
        /// the login is cleared, Main is rebuilt for a free user, and the Login dialog opens over
        /// Main so that the user can log in again. Any other exception is left alone.
        /// </summary>
        public static void HandleInvalidLoginTokenException(Exception ex)
        {
            var apiException = ex as DorvelixApiException;
            if (apiException == null || (apiException.Status != DorvelixApiStatusCodes.InvalidToken && apiException.Status != DorvelixApiStatusCodes.NoUserLoggedIn))
            {
                return;
            }
            log.Warn("The login token is no longer valid - logging out", ex);
            SynoVelConfig.LoginToken = "";
            SynoVelConfig.SaveSettingsThreadSafe();
            App.ClearCache();
            RunTaskInDispachThread(() =>
            {
                Main.GetInstance().InitializeUIAccordingToUser();
                if (Application.Current.Windows.OfType<Login>().Any())
                {
                    return;
                }
                Main.GetInstance().ShowModalBackground(true);
                new Login { Owner = Main.GetInstance() }.ShowDialog();
            });
        }

        public static string GetExeDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string PathCombine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        /// <summary>
        /// A Unix time in seconds as local time.
        /// </summary>
        public static DateTime ToDateTime(long unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
        }

        /// <summary>
        /// Sends every log file that log4net writes to the Dorvelix support, and tells whether
        /// the send worked.
        /// </summary>
        public static bool SendLogfilesToDorvelix()
        {
            try
            {
                foreach (var appender in LogManager.GetRepository().GetAppenders().OfType<FileAppender>())
                {
                    string content;
                    using (var stream = new FileStream(appender.File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream))
                    {
                        content = reader.ReadToEnd();
                    }
                    ApiLogsSend.Invoke(SynoVelConfig.LoginToken, Path.GetFileName(appender.File), content, false, GetCurrentEnvironment());
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("The log files could not be sent", ex);
                return false;
            }
        }

        public static void RestartApplication()
        {
            RunTaskInDispachThread(() =>
            {
                Process.Start(Assembly.GetEntryAssembly().Location, string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => "\"" + a + "\"")));
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Resets the system's idle timer, so the machine does not go to sleep.
        /// </summary>
        public static void PreventSleep()
        {
            SetThreadExecutionState(ES_SYSTEM_REQUIRED);
        }

        public static void CenterWindowOnScreen(Window window)
        {
            var area = SystemParameters.WorkArea;
            window.Left = area.Left + (area.Width - window.Width) / 2;
            window.Top = area.Top + (area.Height - window.Height) / 2;
        }

        /// <summary>
        /// True when any part of the window lies outside the screens.
        /// </summary>
        public static bool IsWindowOutOfBounds(Window window)
        {
            return window.Left < SystemParameters.VirtualScreenLeft
                || window.Top < SystemParameters.VirtualScreenTop
                || window.Left + window.Width > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth
                || window.Top + window.Height > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;
        }

        public static bool ApplicationRunningInAppDataFolder()
        {
            var exeDirectory = GetExeDirectory();
            return exeDirectory.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringComparison.OrdinalIgnoreCase)
                || exeDirectory.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs against another environment than production are not updated.
        /// </summary>
        public static bool SkipUpdates()
        {
            return SynoVelConfig.Environment != "prod";
        }

        public static void PlayCompleteSound()
        {
            System.Media.SystemSounds.Asterisk.Play();
        }

        public static bool IsOutlookInstalled
        {
            get { return Type.GetTypeFromProgID("Outlook.Application") != null; }
        }
    }
}
