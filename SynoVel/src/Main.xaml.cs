using SynoVel.Util;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Brush = System.Windows.Media.Brush;
using BrushConverter = System.Windows.Media.BrushConverter;
using SynoVel.Controls;
using SynoVel.Config;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Diagnostics.Contracts;
using System.Timers;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using System.Configuration;
using System.Windows.Forms;
using SynoVel.Pages;
using Dorvelix;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Api;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Api.Dto.ResponseObjects;
using DorvelixPublicCommon.Connector;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using ListBox = System.Windows.Controls.ListBox;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using DragEventArgs = System.Windows.DragEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using System.Net.NetworkInformation;
using System.Windows.Documents;
using System.Windows.Threading;

using System.Runtime.CompilerServices;

namespace SynoVel
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Window
    {
        /// <summary>
        /// Raises PropertyChanged for the given name with this window as sender.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local before the null check, so a subscriber leaving
            // between the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));

            }
        }
        /// <summary>
        /// Raised through OnPropertyChanged; in this class the ForegroundColor setter is its
        /// caller.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Use the OnPropertyChanged method to raise the event

        private static Main _instance;

        public string FullName
        {
            // Returns the same fixed text on every call, independent of the logged-in user.
            get { return "Hello world"; }
        }


        /// <summary>
        /// Slides gridNotification in. Both storyboards start empty and get their animations in
        /// SetupNotificationStoryBoard, which the constructor calls.
        /// </summary>
        Storyboard showNotificationBoxStoryBoard = new Storyboard();
        Storyboard hideNotificationBoxStoryBoard = new Storyboard();
        /// <summary>
        /// The tray icon lives as long as the window; SetupTaskbarMenu gives it an icon,
        /// double-click action and menu, and it is hidden again on every exit path before the
        /// process ends.
        /// </summary>
        public System.Windows.Forms.NotifyIcon taskbarNotificationIcon = new System.Windows.Forms.NotifyIcon();

        /// <summary>
        /// Receives transfer statistics; the constructor registers the callback that writes upload
        /// and download rates into txtUpload and txtDownload.
        /// </summary>
        SolnoTia globalStatsWrapper = new SolnoTia(SynoVelConfig.GetVersionString());
        /// <summary>
        /// Background for the selected menu entry; "#ddd" is the short hex form of a light grey.
        /// The Show methods apply it and HideAllPages clears it again.
        /// </summary>
        public System.Windows.Media.Brush SelectedPageColor = (Brush)new BrushConverter().ConvertFrom("#ddd");

        private Brush _foregroundColor = Brushes.DarkSeaGreen;
        /// <summary>
        /// The setter raises the change notification on every assignment, even when the same brush
        /// is assigned again.
        /// </summary>
        public Brush ForegroundColor { get => _foregroundColor; set { _foregroundColor = value; OnPropertyChanged("ForegroundColor"); } }

        /// <summary>
        /// Logger named after the declaring type, Main.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The menu entry passed as sender to the last Show method; hover handlers leave it alone
        /// so its highlight survives. It becomes null when a Show method is called from code with a
        /// sender that isn't a StackPanel.
        /// </summary>
        private StackPanel selectedStackPanel;

        /// <summary>
        /// Order matters here: InitializeComponent must create the named controls before any setup
        /// touches them, and _instance is set before the rest so code reached from here, such as
        /// DownloadTransfer from a command-line link, can use GetInstance.
        /// </summary>
        public Main()
        {
            InitializeComponent();


            _instance = this;


            SetupWindowPosition();
            SetupNotificationStoryBoard();
            InitializeUIAccordingToUser();

            // The first element of the array is the executable path; ParseCommandLineVariables
            // skips it.
            ParseCommandLineVariables(Environment.GetCommandLineArgs());
            CheckIfKioskMode();

            // Restores controls for transfers SolnoTia still reports, and switches to the
            // Transfers page if there are any.
            GetOngoingTransfers();
            // The saved limits are bolded in the two stats context menus and also passed to
            // SolnoTia, so a limit chosen in an earlier run applies from startup.
            UpdateUploadSpeedContextMenu(SynoVelConfig.GlobalUploadLimit);
            SolnoTia.SetGlobalUploadLimit(SynoVelConfig.GlobalUploadLimit);
            UpdateDownloadSpeedContextMenu(SynoVelConfig.GlobalDownloadLimit);
            SolnoTia.SetGlobalDownloadLimit(SynoVelConfig.GlobalDownloadLimit);

            // Rates arrive in bytes per second and totals in bytes; rates are multiplied by 8 for
            // BitsToString, so 125,000 bytes per second is shown as the bits form of 1,000,000.
            // The text is set through the dispatcher so the text blocks are touched only on the UI
            // thread.
            globalStatsWrapper.RegisterTransferStatsCallback(
                (uploadBytesPerSec, uploadedTotal, downloadPerSec, downloadedTotal) =>
                {
                    SynoVelUtil.RunTaskInDispachThread(() =>
                    {
                        txtUpload.Text = "U: " + PublicCommonUtil.BitsToString(uploadBytesPerSec * 8) + "/sec   |   T: " + PublicCommonUtil.BytesToString(uploadedTotal);
                        txtDownload.Text = "D: " + PublicCommonUtil.BitsToString(downloadPerSec * 8) + "/sec   |   T: " + PublicCommonUtil.BytesToString(downloadedTotal);
                    });
                });



            // Endless loop on a background task that refreshes menu counters and the transfer icon
            // about once a second.
            SynoVelUtil.RunTask(() =>
            {
                while (true)
                {
                    SynoVelUtil.RunTaskInDispachThread(() =>
                    {
                        var getNumberOfUncompletedItemsInTransfersPage = pageTransfers.GetNumberOfUncompletedItemsInTransfersPage();
                        // A count of 3 shows as "(3)"; a count of 0 shows nothing.
                        menuOutboxCount.Content = getNumberOfUncompletedItemsInTransfersPage > 0 ? "(" + getNumberOfUncompletedItemsInTransfersPage + ")" : "";

                        var numberOfItemsInInbox = pageInbox.GetNumberOfItems();
                        menuInboxCount.Content = (numberOfItemsInInbox > 0 ? "(" + numberOfItemsInInbox + ")" : "");

                        var numberOfItemsInSent = pageSent.GetNumberOfItems();
                        menuSentCount.Content = (numberOfItemsInSent > 0 ? "(" + numberOfItemsInSent + ")" : "");

                        // The animated icon shows while at least one item on the Transfers page is
                        // uncompleted, otherwise the still icon.
                        if (getNumberOfUncompletedItemsInTransfersPage > 0)
                        {
                            this.iconTransfersAnimated.Visibility = Visibility.Visible;
                            iconTransfersStandstill.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            this.iconTransfersAnimated.Visibility = Visibility.Hidden;
                            iconTransfersStandstill.Visibility = Visibility.Visible;
                        }
                        // Hides the outbox entry while the outbox is empty; this check overrides
                        // whatever SetupMenuItemsOnLeftSide or kiosk mode set for it.
                        if (pageTransfers.GetNumberOfItemsInOutbox() == 0)
                        {
                            menuItemOutbox.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            menuItemOutbox.Visibility = Visibility.Visible;

                        }

                    });
                    // The sleep runs on the background task after the update is queued, so the
                    // counters lag by roughly a second at most.
                    Thread.Sleep(1000);
                }
            });




            // Hourly update check on a background task; it never ends, and errors only skip the
            // current round.
            SynoVelUtil.RunTask(() =>
            {
                // Highest auto-update version downloaded in this run; a version is fetched again
                // only when an even newer one appears.
                double autoUpdateVersion = 1;
                // Clears the update folder once at startup, before the first check.
                UpdateHandlerAuto.DeleteUpdateFolder();
                while (true)
                {
                    try
                    {
                        double newestVersionAvailable = UpdateHandler.NewestVersionAvailable();
                        double newestAutoUpdateVersionAvailable = UpdateHandlerAuto.NewestAutoUpdateVersionAvailable();
                        // The notice has no timeout and is set again every hour for as long as a
                        // newer version exists.
                        if (newestVersionAvailable > SynoVelConfig.Version)
                        {
                            SynoVelUtil.RunTaskInDispachThread(() =>
                            {
                                // Formatted with four decimals in the invariant culture, e.g. 2.5
                                // shows as "2.5000" whatever the user's decimal separator.
                                SetTaskbarMessageNoTimeout("A new version of SynoVel (" + newestVersionAvailable.ToString("0.0000", CultureInfo.InvariantCulture) + ") is available - restart in order to update", false);
                            });

                        }

                        // Auto-update needs updates not skipped, the app running from the AppData
                        // folder, and a version above both the installed one and the last
                        // download. With version 3.0 and 3.1 offered, 3.1 is downloaded and
                        // recorded; next hour 3.1 is not above 3.1, so nothing happens. If
                        // DownloadAutoUpdate throws, the version isn't recorded and the next round
                        // retries.
                        if (!SynoVelUtil.SkipUpdates() && SynoVelUtil.ApplicationRunningInAppDataFolder() && newestAutoUpdateVersionAvailable > SynoVelConfig.Version && newestAutoUpdateVersionAvailable > autoUpdateVersion)
                        {
                            log.Info("Newer version detected - downloading AutoUpdate!");
                            UpdateHandlerAuto.DownloadAutoUpdate();
                            autoUpdateVersion = newestAutoUpdateVersionAvailable;
                        }
                    }
                    catch (Exception e)
                    {
                        // Logged at Info level; the loop sleeps and tries again.
                        log.Info("Error checking for new version", e);
                    }
                    // Checks once an hour (3,600,000 ms), also after a failed check.
                    Thread.Sleep(3600000);

                }
            });



            // Reloads user, company and contacts every five minutes (60000*5 = 300,000 ms), the
            // first time five minutes after startup. The try wraps the whole loop, so the first
            // exception ends the refresh for the rest of the session.
            SynoVelUtil.RunTask(() =>
            {
                try
                {
                    while (true)
                    {
                        Thread.Sleep(60000*5);
                        App.GetUser(true);
                        App.GetCompany(true);
                        App.GetContacts(true);
                        OutlookImporter.SyncAddresses();
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Error auto-refreshing User/Company/Contacts. Stopping loop.", e);
                }
            });
        }

        /// <summary>
        /// Adds a TransfersPage control for each transfer SolnoTia reports, skipping any whose
        /// dorvelixCoreTransferId already belongs to an existing outgoing or incoming control.
        /// </summary>
        private void GetOngoingTransfers()
        {
            var ongoingTransfers = SolnoTia.GetOngoingTransfers();

            foreach (var ongoingTransfer in ongoingTransfers)
            {
                // Starts true and is set false when an existing control has the same id; the
                // transfer is added only while it stays true.
                bool transferAlreadyExists = true;
                foreach (var anyTransfer in TransfersPage.GetInstance().transferHolder.Children)
                {
                    if (anyTransfer is OutgoingTransfer)
                    {
                        var outgoingTransfer = anyTransfer as OutgoingTransfer;
                        if (outgoingTransfer.dorvelixCoreTransferId == ongoingTransfer.DorvelixCoreTransferId)
                        {
                            transferAlreadyExists = false;
                        }
                    }
                    else if (anyTransfer is Controls.IncomingTransfer)
                    {
                        var incomingTransfer = anyTransfer as IncomingTransfer;
                        if (incomingTransfer.dorvelixCoreTransferId == ongoingTransfer.DorvelixCoreTransferId)
                        {
                            transferAlreadyExists = false;
                        }
                    }
                }

                if (transferAlreadyExists)
                {

                    // "UPLOAD" becomes an OutgoingTransfer; any other value becomes an
                    // IncomingTransfer.
                    if ( ongoingTransfer.TransferType == "UPLOAD" )
                    {
                        TransfersPage.GetInstance().AddTransfer( new OutgoingTransfer( ongoingTransfer ) );
                    }
                    else
                    {
                        TransfersPage.GetInstance().AddTransfer( new IncomingTransfer( ongoingTransfer ) );
                    }
                }
            }


            // Switches pages whenever SolnoTia returned at least one transfer, even if all of them
            // already had controls.
            if (ongoingTransfers.Any())
            {
                ShowTransfers();
            }
        }

        /// <summary>
        /// Kiosk mode hides seven menu entries; it never makes anything visible, so entries such as
        /// login and outbox keep their current state.
        /// </summary>
        void CheckIfKioskMode()
        {
            if(SynoVelConfig.KioskMode)
            {
                menuItemInbox.Visibility = Visibility.Hidden;
                menuItemSent.Visibility = Visibility.Hidden;
                menuItemDownload.Visibility = Visibility.Hidden;
                menuItemContacts.Visibility = Visibility.Hidden;
                menuItemSettings.Visibility = Visibility.Hidden;
                menuItemReceiveFiles.Visibility = Visibility.Hidden;
                menuItemHelp.Visibility = Visibility.Hidden;

            }
        }
        /// <summary>
        /// A stored value within 1 of zero counts as never saved: a Top of 0 leaves the XAML
        /// position, while 250 or -300 is applied. A window that ends up off-screen is centred
        /// instead.
        /// </summary>
        void SetupWindowPosition()
        {
            if (Math.Abs(SynoVelConfig.MainWindowTop) > 1)
            {
                this.Top = SynoVelConfig.MainWindowTop;
            }
            if (Math.Abs(SynoVelConfig.MainWindowLeft) > 1)
            {
                this.Left = SynoVelConfig.MainWindowLeft;
            }
            if (Math.Abs(SynoVelConfig.MainWindowWidth) > 1)
            {
                this.Width = SynoVelConfig.MainWindowWidth;
            }
            if (Math.Abs(SynoVelConfig.MainWindowHeight) > 1)
            {
                this.Height = SynoVelConfig.MainWindowHeight;
            }
            if (SynoVelUtil.IsWindowOutOfBounds(this))
            {
                SynoVelUtil.CenterWindowOnScreen(this);
            }
        }

        /// <summary>
        /// Rebuilds the user-dependent UI on the dispatcher; the constructor calls it, and so does
        /// login after success or failure.
        /// </summary>
        internal void InitializeUIAccordingToUser()
        {
            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                tbStatus.Text = "";
                this.faSpinner.Visibility = Visibility.Hidden;
                this.Title = SynoVelConfig.GetProgramNameAndVersion();

                SetupTaskbarMenu();

                // CheckIfKioskMode runs after SetupMenuItemsOnLeftSide so kiosk hiding wins over
                // the entries that method makes visible.
                SetAutoDownloaderIcon();
                SetupMenuItemsOnLeftSide();
                CheckIfKioskMode();
                SetupGravatarAndCompanyLogo();
                // Ends on the New page before each page redoes its own user-dependent setup.
                ShowNew();
                pageNew.InitializeUIAccordingToUser();
                pageSent.InitializeUIAccordingToUser();
                pageInbox.InitializeUIAccordingToUser();
                pageTransfers.InitializeUIAccordingToUser();
                pageSettings.InitializeUIAccordingToUser();
                
            });
        }

        /// <summary>
        /// Free users get no name or avatar and the bundled logo; others get their name and
        /// Gravatar image, and Pro2 or higher also the company logo.
        /// </summary>
        private void SetupGravatarAndCompanyLogo()
        {
            if (App.GetUserType() == UserType.Free)
            {
                lblName.Content = "";
                gridAvatar.Visibility = Visibility.Hidden;
                var logo = new BitmapImage();
                logo.BeginInit();
                // The pack URI loads the PNG compiled into the SynoVel assembly.
                logo.UriSource = new Uri("pack://application:,,,/SynoVel;component/gfx/Dorvelix200.png");
                logo.EndInit();
                imgLogo.Source = logo;
            }
            else
            {

                lblName.Content = App.GetUser().name;

                // Gravatar identifies an image by the MD5 of the lowercased email, written as
                // lowercase hex with two digits per byte, so byte 10 becomes "0a".
                // Encoding.Default is the system's ANSI code page.
                MD5 md5Hasher = MD5.Create();
                var hashed = md5Hasher.ComputeHash(Encoding.Default.GetBytes(App.GetUser().email.ToLower()));
                var sb = new StringBuilder();

                foreach (var b in hashed)
                {
                    sb.Append(b.ToString("x2"));
                }

                var imgSrc = new BitmapImage();
                imgSrc.BeginInit();
                // Query asks for a 200-pixel image rated pg, with the "mm" default image when the
                // email has none.
                imgSrc.UriSource = new Uri("https://s.gravatar.com/avatar/" + sb + "?s=200&r=pg&d=mm", UriKind.Absolute);
                imgSrc.EndInit();

                imgAvatar.Source = imgSrc;
                gridAvatar.Visibility = Visibility.Visible;

                // UserType is compared by order, so every type ranked at or above Pro2 gets the
                // company logo.
                if (App.GetUserType() >= UserType.Pro2)
                {
                    // The company is read on a background task and the image built on the
                    // dispatcher, since imgLogo must be set on the UI thread. logourl must be an
                    // absolute URI, or the Uri constructor throws.
                    SynoVelUtil.RunTask(() =>
                    {
                        var logoUrl = App.GetCompany().logourl;
                        SynoVelUtil.RunTaskInDispachThread(() =>
                        {
                            var logo = new BitmapImage();
                            logo.BeginInit();
                            logo.UriSource = new Uri(logoUrl, UriKind.Absolute);
                            logo.EndInit();
                            imgLogo.Source = logo;
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Hides every StackPanel entry except download, then reveals entries by account type: Free
        /// gets login and help; other types get sent, settings, contacts and help, and Pro2 or
        /// higher adds inbox and receive files.
        /// </summary>
        private void SetupMenuItemsOnLeftSide()
        {
            foreach (var anyMenuItem in stackPanelMenuItems.Children)
            {
                if (anyMenuItem is StackPanel && anyMenuItem != menuItemDownload)
                {
                    (anyMenuItem as StackPanel).Visibility = Visibility.Hidden;
                }
            }

            if (App.GetUserType() == UserType.Free)
            {
                menuItemLogin.Visibility = Visibility.Visible;
                menuItemHelp.Visibility = Visibility.Visible;
            }
            else
            {
                menuItemSent.Visibility = Visibility.Visible;
                menuItemSettings.Visibility = Visibility.Visible;
                menuItemContacts.Visibility = Visibility.Visible;
                menuItemHelp.Visibility = Visibility.Visible;
                if (App.GetUserType() >= UserType.Pro2)
                {
                    menuItemInbox.Visibility = Visibility.Visible;
                    menuItemReceiveFiles.Visibility = Visibility.Visible;
                }
            }
        }

        internal void ParseCommandLineVariables(string[] args)
        {
            if (args.Length > 1)
            {
                var newFilesToAdd = false;
                // Skips the executable path; arguments that are neither an existing file nor a
                // directory are ignored.
                foreach (string dirOrFile in args.Skip(1))
                {
                    if (System.IO.File.Exists(dirOrFile) || Directory.Exists(dirOrFile))
                    {
                        pageNew.fileAndDirHandler.AddFileOrDirectory(dirOrFile);
                        newFilesToAdd = true;
                    }
                }

                if (newFilesToAdd)
                {
                    // The New page is refreshed once, after all paths have been added.
                    pageNew.RefreshUI();
                }
                // A link is handled only when it is the sole argument; paths and a link together
                // ignore the link.
                if (args.Length == 2 && args[1].Contains("dorvelix://"))
                {
                    try
                    {
                        string uri = args[1];
                        // Only the part before '?' is logged, which keeps query values such as the
                        // password out of the log.
                        log.Debug("Parsing " + uri.Split('?')[0]);
                        // Splits the query into a name-to-value map with values unescaped:
                        // "action=download&transferid=abc&password=p%20w" gives action "download",
                        // transferid "abc", password "p w". A missing '?' or '=' or a repeated
                        // name throws and lands in the catch below.
                        var args2 = uri.Split('?')[1].Split('&').ToDictionary(arg => arg.Split('=')[0], arg => Uri.UnescapeDataString(arg.Split('=')[1]));
                        // A missing action throws KeyNotFoundException, handled below; actions
                        // other than "download" do nothing.
                        var action = args2["action"];
                        log.Debug("Action: " + action);

                        if (action == "download")
                        {
                            var transferid = args2.ContainsKey("transferid") ? args2["transferid"] : null;
                            var trackid = args2.ContainsKey("trackid") ? args2["trackid"] : null;

                            // At least one of the two ids is needed; a link with neither is
                            // reported and ignored.
                            if ( transferid == null && trackid == null )
                            {
                                MessageBoxExtended.Show("URI needs to contain at least 'transferid' or 'trackid': " + uri);
                                return;
                            }

                            var password = args2.ContainsKey("password") ? args2["password"] : null;
                            // Missing values are passed as null, and true brings the window to the
                            // front before the folder dialog opens.
                            DownloadTransfer( transferid, trackid, password, true );
                        }

                    }
                    catch (Exception e)
                    {
                        // The message repeats only the part before '?'.
                        var msg = "Unable to start download from URI " + args[1].Split('?')[0];
                        log.Warn(msg, e);
                        MessageBoxExtended.Show(msg + " " + e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Asks where to save a transfer and adds it to the Transfers page as an IncomingTransfer;
        /// either id may be null, and the transfer is looked up on the server while the dialog is
        /// open.
        /// </summary>
        public void DownloadTransfer( string transferId, string trackId, string password, bool hideAndShowMainWindow = true )
        {
            // The body is an async lambda on the dispatcher, so the await below frees the UI
            // thread instead of blocking it.
            SynoVelUtil.RunTaskInDispachThread(async () =>
            {
                // The transfer is fetched on a background task while the folder dialog below is
                // open.
                var lookup = Task.Run(() =>
                {
                    var environment = SynoVelUtil.GetCurrentEnvironment();
                    // Any exception stays inside the lookup task and is only read after the dialog
                    // closes.
                    return ApiTransferGet.Invoke(transferId, trackId, password, SynoVelConfig.LoginToken, false, environment, null, null, null).transfer;
                });

                if (hideAndShowMainWindow)
                {
                    // Minimising and restoring, then activating, brings the window to the front
                    // even if it was minimised or behind other windows.
                    GetInstance().WindowState = WindowState.Minimized;
                    GetInstance().WindowState = WindowState.Normal;
                    GetInstance().Activate();
                }

                var f = new FolderBrowserDialog();
                f.Description = "Downloading files from Dorvelixl...\n\nWhere do you want the files to be saved?\n\n";
                // Preselects the last download folder, but only if it still exists.
                if (!string.IsNullOrEmpty(SynoVelConfig.LastDirectoryDownloadedTo) && Directory.Exists(SynoVelConfig.LastDirectoryDownloadedTo))
                {
                    f.SelectedPath = SynoVelConfig.LastDirectoryDownloadedTo;
                }
                // The dialog is modal and owned by this window through Wpf32Window.
                if (f.ShowDialog(new Wpf32Window(this)) == System.Windows.Forms.DialogResult.OK)
                {
                    // The chosen folder is saved before the lookup result is known, so it is kept
                    // even if the download can't start.
                    SynoVelConfig.LastDirectoryDownloadedTo = f.SelectedPath;
                    SynoVelConfig.SaveSettingsThreadSafe();

                    // After the user picks a folder, this waits up to 20 seconds for the
                    // background lookup, with the window still responding. If the dialog is
                    // cancelled, the transfer is never used.
                    await Task.WhenAny(lookup, Task.Delay(TimeSpan.FromSeconds(20)));
                    // A failed lookup, or one still running when the 20 seconds end, gives null.
                    // After a timeout lookup.Exception is null, so the warning is logged without
                    // an exception.
                    var transfer = lookup.Status == TaskStatus.RanToCompletion ? lookup.Result : null;

                    if (transfer != null)
                    {
                        // Switches to the Transfers page, then adds the transfer with the chosen
                        // folder, marked as received.
                        GetInstance().ShowTransfers();
                        TransfersPage.GetInstance().AddTransfer(new IncomingTransfer(transfer, trackId, password, f.SelectedPath, SentOrReceivedTransferEnum.Received));
                        return;
                    }

                    // Names the transfer id, or the track id when there is none.
                    var msg = "Unable to start download - could not get transfer " + (transferId ?? trackId);
                    log.Warn(msg, lookup.Exception);
                    MessageBoxExtended.Show(msg);
                }
            });
        }

        /// <summary>
        /// Sets up the tray icon: double-click restores the window, and the menu offers sending by
        /// email or URL, the website for logged-in users, sending logfiles and exit.
        /// </summary>
        void SetupTaskbarMenu()
        {
            // Dorvelix.ico is loaded from the executable's folder, so the file must ship next to
            // the exe.
            var path = SynoVelUtil.PathCombine(SynoVelUtil.GetExeDirectory(), "Dorvelix.ico");
            taskbarNotificationIcon.Icon = new System.Drawing.Icon(path);
            taskbarNotificationIcon.Visible = true;
            // Restores a window hidden by minimise-to-tray or by a close that was turned into
            // hiding.
            taskbarNotificationIcon.DoubleClick +=
                delegate (object sender, EventArgs args)
                {
                    this.Activate();
                    this.Show();
                    this.WindowState = WindowState.Normal;
                };

            // ContextMenu is the WinForms type here, because NotifyIcon takes a WinForms menu.
            ContextMenu notifyIconContextMenu = new ContextMenu();

            // This entry and "Send to URL" differ only in the flag passed to
            // SetTransfermodeSendToUrl before the file browser opens.
            System.Windows.Forms.MenuItem mniFileToEmail = new System.Windows.Forms.MenuItem();
            mniFileToEmail.Text = "Send to Email";
            mniFileToEmail.Click += delegate (object sender, EventArgs args)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
                ShowNew();
                pageNew.SetTransfermodeSendToUrl(false);
                pageNew.BrowseForFiles();
            };
            notifyIconContextMenu.MenuItems.Add(mniFileToEmail);

            System.Windows.Forms.MenuItem mniFileToWeb = new System.Windows.Forms.MenuItem();
            mniFileToWeb.Text = "Send to URL";
            mniFileToWeb.Click += delegate (object sender, EventArgs args)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
                ShowNew();
                pageNew.SetTransfermodeSendToUrl(true);
                pageNew.BrowseForFiles();
            };
            notifyIconContextMenu.MenuItems.Add(mniFileToWeb);

            // The website entry is added only for non-Free users and opens the /sent page of the
            // current environment.
            if (App.GetUserType() != UserType.Free)
            {
                System.Windows.Forms.MenuItem mniLogon = new System.Windows.Forms.MenuItem();
                mniLogon.Text = "Log on to www.dorvelix.com";
                mniLogon.Click += delegate (object sender, EventArgs args)
                {
                    Process.Start(SynoVelUtil.GetCurrentEnvironmentBaseUrl() + "/sent");
                };
                notifyIconContextMenu.MenuItems.Add(mniLogon);
            }
            // A WinForms menu item with the text "-" is drawn as a separator.
            notifyIconContextMenu.MenuItems.Add(new System.Windows.Forms.MenuItem("-"));

            System.Windows.Forms.MenuItem mniSendLogfiles = new System.Windows.Forms.MenuItem();
            mniSendLogfiles.Text = "Send logfiles to Dorvelix support";
            mniSendLogfiles.Click += delegate (object sender, EventArgs args)
            {
                // The logfiles are sent inside the click handler, and the message box reports the
                // boolean result.
                MessageBoxExtended.Show(GetWindow(this), SynoVelUtil.SendLogfilesToDorvelix() ? "Logfiles were successfully sent to Dorvelix.com!" : "Logfiles could not be sent.", "SynoVel", MessageBoxButton.OK);
            };
            notifyIconContextMenu.MenuItems.Add(mniSendLogfiles);


            notifyIconContextMenu.MenuItems.Add(new System.Windows.Forms.MenuItem("-"));

            System.Windows.Forms.MenuItem mniExit = new System.Windows.Forms.MenuItem();
            mniExit.Text = "Exit";
            mniExit.Click += delegate (object sender, EventArgs args)
            {
                // The icon is hidden first so it isn't left behind in the tray when the process
                // ends.
                taskbarNotificationIcon.Visible = false;
                System.Environment.Exit(0);
            };
            notifyIconContextMenu.MenuItems.Add(mniExit);

            taskbarNotificationIcon.ContextMenu = notifyIconContextMenu;

        }

        /// <summary>
        /// Builds the animations that slide gridNotification in and out along the X axis; the show
        /// storyboard hides the box on its own one second after it finishes.
        /// </summary>
        void SetupNotificationStoryBoard()
        {

            DoubleAnimation da = new DoubleAnimation();
            // Slides in from 200 pixels right to 0 over one second, with an elastic ease of 2
            // oscillations and springiness 5.
            da.From = 200;
            da.To = 0;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
            var springEase = new ElasticEase();
            springEase.Oscillations = 2;
            springEase.Springiness = 5;
            da.EasingFunction = springEase;

            Storyboard.SetTarget(da, gridNotification);
            // This path works only while gridNotification's RenderTransform is a
            // TranslateTransform.
            Storyboard.SetTargetProperty(da, new System.Windows.PropertyPath("RenderTransform.(TranslateTransform.X)"));
            showNotificationBoxStoryBoard.Children.Add(da);

            DoubleAnimation da2 = new DoubleAnimation();
            da2.From = 0;
            // Slides out to 300 pixels over half a second, further than the 200 the box starts
            // from.
            da2.To = 300;
            da2.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            var springEase2 = new ElasticEase();
            springEase2.Oscillations = 2;
            springEase2.Springiness = 5;
            da2.EasingFunction = springEase2;


            Storyboard.SetTarget(da2, gridNotification);
            Storyboard.SetTargetProperty(da2, new System.Windows.PropertyPath("RenderTransform.(TranslateTransform.X)"));
            hideNotificationBoxStoryBoard.Children.Add(da2);

            hideNotificationBoxStoryBoard.Completed += (object sender, EventArgs args) => { };

            // After the show animation the box stays one second, awaited without blocking the UI,
            // then hides: about 2.5 seconds from start to gone.
            showNotificationBoxStoryBoard.Completed += async (object sender, EventArgs args) =>
            {
                await Task.Delay(1000);
                hideNotificationBoxStoryBoard.Begin();
            };
        }

        /// <summary>
        /// Returns the most recently constructed window, or null before any constructor has run.
        /// </summary>
        public static Main GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Shows or hides the canvas that covers the window behind popups.
        /// </summary>
        public void ShowModalBackground(bool val)
        {
            modalCanvas.Visibility = (val ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Shows a status text with an optional spinner and clears it after the timeout in
        /// milliseconds, 5000 by default.
        /// </summary>
        public void SetTaskbarMessage(string strMessage, bool showSpinner = true, int timeout = 5000)
        {
            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                tbStatus.Text = strMessage;
                faSpinner.Visibility = showSpinner ? Visibility.Visible : Visibility.Hidden;
                // -1 keeps the message until something else replaces it; any other value is waited
                // out on a background task.
                if (timeout != -1)
                {
                    SynoVelUtil.RunTask(delegate ()
                    {
                        Thread.Sleep(timeout);
                        SynoVelUtil.RunTaskInDispachThread(() =>
                        {
                            // Clears only if the text is unchanged: message A set at 0 s with 5 s,
                            // then B at 2 s; when A's timer fires it finds B and leaves it.
                            if (tbStatus.Text == strMessage)
                            {
                                tbStatus.Text = "";
                                faSpinner.Visibility = Visibility.Hidden;
                            }
                        });
                    });
                }
            });
        }

        public void SetTaskbarMessageNoTimeout(string strMessage, bool showSpinner = true)
        {
            // Passes -1, the value that skips the clearing timer.
            SetTaskbarMessage( strMessage, showSpinner, -1 );
        }

        public void ShowTransfers()
        {
            // Passes the page itself as sender; it isn't a StackPanel, so the menu selection
            // becomes null.
            ShowTransfers(pageTransfers);
        }
        public void ShowNew()
        {
            ShowNew(pageNew);
        }

        /// <summary>
        /// Unlike the other Show methods, this one highlights no menu entry.
        /// </summary>
        void ShowNew(object sender = null, RoutedEventArgs e = null)
        {
            selectedStackPanel = sender as StackPanel;

            HideAllPages();

            this.pageNew.Visibility = Visibility.Visible;
        }

        void ShowInbox(object sender = null, RoutedEventArgs e = null)
        {
            selectedStackPanel = sender as StackPanel;
            HideAllPages();
            this.pageInbox.Visibility = Visibility.Visible;
            this.menuItemInbox.Background = SelectedPageColor;
        }

        void ShowTransfers(object sender = null, RoutedEventArgs e = null)
        {
            selectedStackPanel = sender as StackPanel;
            HideAllPages();
            this.pageTransfers.Visibility = Visibility.Visible;
            this.menuItemOutbox.Background = SelectedPageColor;
        }

        void ShowSent(object sender = null, RoutedEventArgs e = null)
        {
            selectedStackPanel = sender as StackPanel;
            HideAllPages();
            this.pageSent.Visibility = Visibility.Visible;
            this.menuItemSent.Background = SelectedPageColor;
        }

        void ShowSettings(object sender = null, RoutedEventArgs e = null)
        {
            selectedStackPanel = sender as StackPanel;
            HideAllPages();
            pageSettings.Visibility = Visibility.Visible;
            this.menuItemSettings.Background = SelectedPageColor;
        }

        /// <summary>
        /// Hides every page control and clears the background of every menu entry, so each Show
        /// method starts from a blank state.
        /// </summary>
        void HideAllPages()
        {
            foreach (var anyUserControl in stackPanelPages.Children)
            {
                if (anyUserControl is UserControl)
                {
                    (anyUserControl as UserControl).Visibility = Visibility.Hidden;
                }
            }

            foreach (var anyMenuItem in stackPanelMenuItems.Children)
            {
                if (anyMenuItem is StackPanel)
                {
                    (anyMenuItem as StackPanel).Background = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Hover colour for menu entries; the selected entry is skipped so its highlight isn't
        /// replaced.
        /// </summary>
        void menuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!(e.Source is StackPanel))
            {
                return;
            }

            if (e.Source as StackPanel == selectedStackPanel)
            {
                return;
            }
            ((StackPanel)e.Source).Background = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#e0e0e0");
        }

        /// <summary>
        /// Resets the hover colour when the mouse leaves, except on the selected entry.
        /// </summary>
        void menuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.Source as StackPanel == selectedStackPanel)
            {
                return;
            }
            (e.Source as StackPanel).Background = Brushes.Transparent;
        }

        /// <summary>
        /// Hides the tray icon, lets UpdateHandlerAuto apply a downloaded update, then ends the
        /// process, which also stops the background loops.
        /// </summary>
        void Window_Closed( object sender, EventArgs e )
        {
            try
            {
                taskbarNotificationIcon.Visible = false;
            }
            catch (Exception) { }

            UpdateHandlerAuto.DoUpdateWhenClosingApplication();

            try
            {
                System.Environment.Exit(0);
            }
            catch (Exception) { }
        }

        private void Window_DragEnter(object sender, DragEventArgs e)
        {

            // Shows the copy cursor while files are dragged over the window; the drop is handled
            // in Main_OnDrop.
            e.Effects = DragDropEffects.Copy;
        }

        private void Window_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Saves position and size, which SetupWindowPosition reads at the next start.
        /// </summary>
        void SaveSizeAndLocation(object sender, EventArgs e)
        {
            SynoVelConfig.MainWindowTop = Top;
            SynoVelConfig.MainWindowLeft = Left;
            SynoVelConfig.MainWindowWidth = Width;
            SynoVelConfig.MainWindowHeight = Height;
            SynoVelConfig.SaveSettingsThreadSafe();

        }

        void receiveFilesFromOthers(object sender, MouseButtonEventArgs e)
        {
            // Opens the company's receivefilesurl in the default browser.
            Process.Start(App.GetCompany().receivefilesurl);
        }

        void helpClick(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://support.dorvelix.com/");
        }

        void Window_StateChanged(object sender, EventArgs e)
        {
            // With MinimizeToTray set, a minimised window is hidden; the tray icon's double-click
            // brings it back.
            if (WindowState == System.Windows.WindowState.Minimized && SynoVelConfig.MinimizeToTray)
            {
                this.Hide();
            }
        }

        /// <summary>
        ///  Show a windows Notification Balloon.
        /// </summary>
        internal void ShowTaskbarNotification( string message, string title = "SynoVel", int timeoutSecs = 3, ToolTipIcon icon = ToolTipIcon.Info, EventHandler eventHandler = null )
        {
            // Runs on the dispatcher because the NotifyIcon belongs to the UI thread.
            SynoVelUtil.RunTaskInDispachThread(delegate ()
            {
                if (eventHandler != null)
                {
                    // The click handler is attached before the balloon appears so a click on it is
                    // caught.
                    taskbarNotificationIcon.BalloonTipClicked += eventHandler;
                }
                taskbarNotificationIcon.ShowBalloonTip(timeoutSecs, title, message, icon);
                if (eventHandler != null)
                {
                    Task.Run(() =>
                    {
                        // Removes the handler one second after the balloon's timeout: 3 seconds
                        // gives a 4000 ms wait, done on a thread-pool thread.
                        Thread.Sleep(timeoutSecs * 1000 + 1000);
                        taskbarNotificationIcon.BalloonTipClicked -= eventHandler;
                    });
                }
            });
        }

        /// <summary>
        /// Asks before closing when transfers are unfinished; with MinimizeToTray the close becomes
        /// a hide.
        /// </summary>
        private void Window_Closing( object sender, CancelEventArgs e )
        {
            int numberOfIncompleteTransfers = 0;
            foreach ( var anyTransfer in pageTransfers.transferHolder.Children )
            {
                var commonTransfer = anyTransfer as TransferControl;
                // Idle, paused and transferring controls count as unfinished.
                if ( commonTransfer.TransferStatus == TransferStatusEnum.Idle || commonTransfer.TransferStatus == TransferStatusEnum.Paused || commonTransfer.TransferStatus == TransferStatusEnum.Transferring )
                {
                    numberOfIncompleteTransfers++;
                }
            }
            if ( numberOfIncompleteTransfers > 0 && !SynoVelConfig.MinimizeToTray )
            {
                // Adds the plural "s" for more than one transfer; answering No cancels the close.
                if ( MessageBoxExtended.Show( $"You currently have {numberOfIncompleteTransfers} unfinished transfer{(numberOfIncompleteTransfers > 1 ? "s" : "")}.\n\nAre you sure you want to close SynoVel?", "SynoVel", MessageBoxButton.YesNo ) == MessageBoxResult.No )
                {
                    e.Cancel = true;
                    return;
                }
            }

            // With MinimizeToTray the close is cancelled and the window hidden, so no question is
            // asked and transfers keep running.
            if ( SynoVelConfig.MinimizeToTray )
            {
                e.Cancel = true;
                this.Hide();
            }
            else
            {
                // Otherwise the close goes ahead and Window_Closed ends the process.
                taskbarNotificationIcon.Visible = false;
            }
               
        }

        void DorvelixButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SynoVelConfig.KioskMode)
            {
                // In kiosk mode the button also clears the Transfers page before returning to the
                // New page.
                pageTransfers.ClearAll(null, null);
            }
            ShowNew();
        }

        /// <summary>
        /// Shows the auto-downloader state from the configuration: green and "On", or grey and
        /// "Off".
        /// </summary>
        public void SetAutoDownloaderIcon()
        {
            var autodownloadEnabled = SynoVelConfig.AutoDownloadEnabled;

            if (autodownloadEnabled)
            {
                faCirle.Foreground = Brushes.Green;
                tbAutoDownloaderStatus.Text = "Auto Downloader: On";
            }
            else
            {
                faCirle.Foreground = Brushes.Gray;
                tbAutoDownloaderStatus.Text = "Auto Downloader: Off";
            }
        }

        void Main_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time the window becomes visible, after one second, non-Free users with Outlook
            // registered are asked once whether to sync addresses.
            if (IsVisible)
            {
                SynoVelUtil.RunTask(() =>
                {
                    Thread.Sleep(1000);
                    SynoVelUtil.RunTaskInDispachThread(() =>
                    {
                        // GetTypeFromProgID returns null when no "Outlook.Application" COM class
                        // is registered.
                        if (App.GetUserType() != UserType.Free && Type.GetTypeFromProgID("Outlook.Application") != null)
                        {
                            // An empty setting means the question was never answered; storing
                            // "YES" or "NO" keeps it from being asked again.
                            if (SynoVelConfig.AutoSyncContacts == "")
                            {
                                MessageBoxResult result = MessageBoxExtended.Show(GetWindow(this), "Synchronize email addresses from Outlook?", "SynoVel", MessageBoxButton.YesNo);
                                if (result == MessageBoxResult.Yes)
                                {
                                    SynoVelConfig.AutoSyncContacts = "YES";
                                    OutlookImporter.SyncAddresses();
                                }
                                else
                                {
                                    SynoVelConfig.AutoSyncContacts = "NO";
                                }
                                SynoVelConfig.SaveSettingsThreadSafe();
                            }
                        }
                    });
                });
            }
        }

        void MenuItemReceiveFiles_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the company's incoming-files page, built from the company id.
            Process.Start("https://www.dorvelix.com/incoming/" + App.GetCompany().id);
        }

        void OpenContactsWebpage(object sender, MouseButtonEventArgs e)
        {
            Process.Start(SynoVelUtil.GetCurrentEnvironmentBaseUrl() + "/contacts");
        }

        /// <summary>
        /// Logs in through the browser on a background task, then rebuilds the UI for the new user;
        /// on any failure it resets the configuration and rebuilds.
        /// </summary>
        void login_Click(object sender, MouseButtonEventArgs e)
        {
            SynoVelUtil.RunTask(() =>
            {
                try
                {
                    // The returned token is checked with Authenticator.GetUser; any status other
                    // than "OK" is thrown with the server's message and handled below.
                    string token = DorvelixAuthenticator.OpenBrowserWithDorvelixLogin();

                    Authenticator authenticator = new Authenticator();
                    UserGetResponse response = authenticator.GetUser(token);
                    if (response.responsestatus != "OK")
                    { 
                        throw new ApplicationException(response.errormessage);
                    }
                    log.Debug("User logged in");
                    // The token is stored and saved only after the server accepted it.
                    SynoVelConfig.LoginToken = token;
                    SynoVelConfig.SaveSettingsThreadSafe();

                    SynoVelUtil.RunTaskInDispachThread(() =>
                    {
                        // Minimising and restoring brings the window back in front of the browser.
                        this.WindowState = WindowState.Minimized;
                        this.WindowState = WindowState.Normal;
                        // The cache is cleared before data is reloaded and the UI rebuilt, so the
                        // previous account's data isn't reused.
                        App.ClearCache();
                        App.LoadUserContactsAndCompanyFromServerInParalell();
                        InitializeUIAccordingToUser();
                    });
                }
                catch (Exception ex)
                {
                    SynoVelUtil.RunTaskInDispachThread(() =>
                    {
                        // Any failure shows its message, resets and saves the configuration,
                        // clears the cache and rebuilds the UI on the New page.
                        MessageBoxExtended.Show(ex.Message);
                        SynoVelConfig.Reset();
                        SynoVelConfig.SaveSettingsThreadSafe();
                        App.ClearCache();
                        Main.GetInstance().InitializeUIAccordingToUser();
                        Main.GetInstance().ShowNew();

                    });
                }
            });
        }

        void btnBlockedOKClick(object sender, RoutedEventArgs e)
        {
            ShowModalBackground(false);
            blockedPopup.IsOpen = false;
            // Closes the blocked popup and its backdrop, then opens the business page.
            Process.Start("https://www.dorvelix.com/business");
        }

        public void ShowBlockedPopup()
        {
            // Shows the backdrop and the blocked popup together; btnBlockedOKClick closes both.
            ShowModalBackground(true);
            blockedPopup.IsOpen = true;
        }

        void ShowDownloadPopup(object sender, MouseButtonEventArgs e)
        {
            // Each opening starts with empty fields, the password row hidden and standard borders.
            ShowModalBackground(true);
            downloadPopup.IsOpen = true;
            tbDownloadUrl.Text = "";
            txtDownloadPassword.Password = "";
            spDownloadPassword.Visibility = Visibility.Hidden;
            tbDownloadUrl.Focus();
            borderDownloadUrl.BorderBrush = ColorManager.Instance.BorderBrushStandard;
            borderPassword.BorderBrush = ColorManager.Instance.BorderBrushStandard;
        }

        /// <summary>
        /// Reads a transfer link from the popup, finds the transfer, then closes the popup and
        /// starts DownloadTransfer; errors mark the field in red or ask for a password.
        /// </summary>
        void btnDownloadTransferClicked(object sender, RoutedEventArgs e)
        {
            borderDownloadUrl.BorderBrush = ColorManager.Instance.BorderBrushStandard;
            borderPassword.BorderBrush = ColorManager.Instance.BorderBrushStandard;

            // Spaces are removed in the text box too, so the user sees the cleaned link.
            tbDownloadUrl.Text = tbDownloadUrl.Text.Replace(" ", "");

            var downloadUrl = tbDownloadUrl.Text;
            string password = null;
            string idOrTrackId = null;

            if (string.IsNullOrEmpty( downloadUrl ) )
            {
                borderDownloadUrl.BorderBrush = ColorManager.Instance.BorderBrushError;
                return;
            }
            borderDownloadUrl.BorderBrush = ColorManager.Instance.BorderBrushStandard;

            if (!downloadUrl.ToLower().StartsWith("https://"))
            {
                downloadUrl = "https://" + downloadUrl;
                tbDownloadUrl.Text = downloadUrl;
            }

            // A password is sent only once the password row is visible, which happens after the
            // server asked for one.
            if (spDownloadPassword.Visibility == Visibility.Visible)
            {
                password = txtDownloadPassword.Password;
            }

            DorvelixPublicCommon.Api.Dto.Entities.Transfer transfer = null;
            try
            {
                if (downloadUrl.ToLower().Contains("short.example/"))
                {
                    //short url
                    idOrTrackId = downloadUrl.Substring(downloadUrl.IndexOf("short.example/", StringComparison.OrdinalIgnoreCase) + "short.example/".Length);
                    transfer = ApiTransferGet.Invoke(null, idOrTrackId, password, SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment(), null, null, null).transfer;
                }
                else if (downloadUrl.ToLower().Contains("dorvelix.com/d/"))
                {
                    // Everything after "/d/" is the transfer id and idOrTrackId stays null; a "d="
                    // link is read the same way in the branch below.
                    transfer = ApiTransferGet.Invoke(downloadUrl.Substring(downloadUrl.IndexOf("dorvelix.com/d/", StringComparison.OrdinalIgnoreCase) + "dorvelix.com/d/".Length), null, password, SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment(), null, null, null).transfer;
                }
                else if (downloadUrl.ToLower().Contains("dorvelix.com/t/")) //OLD URL FORMAT
                {
                    //trackid url
                    idOrTrackId = downloadUrl.Substring(downloadUrl.IndexOf("dorvelix.com/t/", StringComparison.OrdinalIgnoreCase) + "dorvelix.com/t/".Length);
                    // Everything after "/t/" is the track id.
                    transfer = ApiTransferGet.Invoke(null, idOrTrackId, password, SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment(), null, null, null).transfer;
                }
                else if (downloadUrl.ToLower().Contains("d="))
                {
                    //id only url
                    transfer = ApiTransferGet.Invoke(downloadUrl.Substring(downloadUrl.IndexOf("d=", StringComparison.OrdinalIgnoreCase) + "d=".Length), null, password, SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment(), null, null, null).transfer;
                }
                // This check stands apart from the chain above, so any link containing "t=" is
                // looked up by the text after it, and that result replaces an earlier one.
                if (downloadUrl.ToLower().Contains("t="))
                {
                    idOrTrackId = downloadUrl.Substring(downloadUrl.IndexOf("t=", StringComparison.OrdinalIgnoreCase) + "t=".Length);
                    transfer = ApiTransferGet.Invoke(null, idOrTrackId, password, SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment(), null, null, null).transfer;
                }

                // Null means no pattern matched or the lookup returned no transfer; the field is
                // marked red and refocused.
                if (transfer != null)
                {
                    if (transfer.isexpired)
                    {
                        ShowModalBackground(false);
                        downloadPopup.IsOpen = false;
                        MessageBoxExtended.Show("This transfer has expired - please contact support@dorvelix.com to see if it can be recovered from our backup systems.");
                        return;
                    }
                    ShowModalBackground(false);
                    downloadPopup.IsOpen = false;
                    // Passes the track id, null for links read by transfer id, and false because
                    // the popup already had the window in front.
                    DownloadTransfer(transfer.id, idOrTrackId, password, false);
                }
                else
                {
                    log.Warn("Unable to download transfer " + downloadUrl);
                    borderDownloadUrl.BorderBrush = ColorManager.Instance.BorderBrushError;
                    tbDownloadUrl.Focus();
                }
            }
            catch (Exception ex)
            {
                // API errors the user can act on are handled in place; all others fall through to
                // the log and message below.
                if (ex is DorvelixPublicCommon.Api.DorvelixApiException)
                {
                    var fex = (DorvelixPublicCommon.Api.DorvelixApiException)ex;
                    // An unknown transfer or key marks the field red and keeps the popup open.
                    if (fex.Status == DorvelixApiStatusCodes.TransferNotFound || fex.Status == DorvelixApiStatusCodes.TransferKeyNotFound)
                    {
                        borderDownloadUrl.BorderBrush = ColorManager.Instance.BorderBrushError;
                        tbDownloadUrl.Focus();
                        return;
                    }
                    else if (fex.Status == DorvelixApiStatusCodes.TransferPasswordRequired)
                    {
                        //password
                        spDownloadPassword.Visibility = Visibility.Visible;
                        borderPassword.BorderBrush = ColorManager.Instance.BorderBrushError;
                        // Shows the password row and focuses it at ContextIdle, after layout,
                        // because a hidden element cannot take focus; the next click sends the
                        // password.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)(() =>
                        {
                            txtDownloadPassword.Focus();

                        }));

                        return;
                    }
                    else if (fex.Status == DorvelixApiStatusCodes.TransferExpired)
                    {
                        //expired
                        ShowModalBackground(false);
                        downloadPopup.IsOpen = false;
                        MessageBoxExtended.Show("This transfer has expired - please contact support@dorvelix.com to see if it can be recovered via backup systems.");
                        return;
                    }

                }
                // Other errors are logged and shown with the link and the exception message.
                log.Warn("Unable to download transfer '" + downloadUrl + "'. Error:", ex);
                MessageBoxExtended.Show("Unable to download transfer with url '" + downloadUrl + "'. Exception:" + ex.Message);
            }
        }

        void btnDownloadTransferCancel(object sender, RoutedEventArgs e)
        {
            // Clears the link and closes the popup and backdrop.
            tbDownloadUrl.Text = "";
            downloadPopup.IsOpen = false;
            ShowModalBackground(false);
        }

        void enterPressedStartDownload(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return starts the download through the dispatcher; the click handler doesn't use its
            // null arguments.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SynoVelUtil.RunTaskInDispachThread(() =>
                {
                    btnDownloadTransferClicked(null, null);
                });
            }
        }

        void MouseClicked(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("Clicked");
            // Activates the window and puts focus in the link field.
            GetInstance().Activate();
            tbDownloadUrl.Focus();
        }

        /// <summary>
        /// Sets the global upload limit from the clicked menu entry and saves it in the
        /// configuration.
        /// </summary>
        void SetUploadLimitClickHandler(object sender, RoutedEventArgs e)
        {
            UpdateUploadSpeedContextMenu();
            (sender as MenuItem).FontWeight = FontWeights.Bold;
            var upSpeed = sender as MenuItem;
            Console.WriteLine(upSpeed.Name);
            // The entry's name after its first two characters is read as a number and divided by
            // 8: "8000" gives 1000 bytes per second, and integer division drops remainders. A name
            // whose rest isn't a number throws FormatException.
            var valueToSet = (int.Parse(upSpeed.Name.Substring(2))) / 8;
            Console.WriteLine("Setting Global upload limit to " + valueToSet + " bytes per sec");
            log.Info("Setting Global upload limit to " + valueToSet + " bytes per sec");
            SolnoTia.SetGlobalUploadLimit(valueToSet);

            SynoVelConfig.GlobalUploadLimit = valueToSet;
            SynoVelConfig.SaveSettingsThreadSafe();
        }

        /// <summary>
        /// Unbolds every entry, then bolds the one whose name gives the value; with null, none is
        /// bolded. Entries that aren't MenuItems, such as separators, are skipped.
        /// </summary>
        void UpdateUploadSpeedContextMenu(long? valueToSetActive = null)
        {
            foreach (var item in txtUpload.ContextMenu.Items)
            {
                if (item is MenuItem)
                {
                    var upSpeed = item as MenuItem;
                    upSpeed.FontWeight = FontWeights.Normal;
                    if (valueToSetActive != null && (int.Parse(upSpeed.Name.Substring(2)) / 8) == valueToSetActive.Value)
                    {
                        upSpeed.FontWeight = FontWeights.Bold;
                    }
                }
            }
        }

        /// <summary>
        /// Same as the upload handler, for the download limit and the txtDownload menu.
        /// </summary>
        void SetDownloadLimitClickHandler(object sender, RoutedEventArgs e)
        {
            UpdateDownloadSpeedContextMenu();
            (sender as MenuItem).FontWeight = FontWeights.Bold;
            var downSpeed = sender as MenuItem;
            Console.WriteLine(downSpeed.Name);
            var valueToSet = (int.Parse(downSpeed.Name.Substring(2))) / 8;
            log.Info("Setting Global download limit to " + valueToSet + " bytes per sec");
            SolnoTia.SetGlobalDownloadLimit(valueToSet);
            SynoVelConfig.GlobalDownloadLimit = valueToSet;
            SynoVelConfig.SaveSettingsThreadSafe();
        }

        /// <summary>
        /// Same as the upload version, applied to the download menu.
        /// </summary>
        void UpdateDownloadSpeedContextMenu(long? valueToSetActive = null)
        {
            foreach (var item in txtDownload.ContextMenu.Items)
            {
                if (item is MenuItem)
                {
                    var upSpeed = item as MenuItem;
                    upSpeed.FontWeight = FontWeights.Normal;
                    if (valueToSetActive != null && (int.Parse(upSpeed.Name.Substring(2)) / 8) == valueToSetActive.Value)
                    {
                        upSpeed.FontWeight = FontWeights.Bold;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the text block's context menu on a left mouse-up, placed at the text block;
        /// Handled stops the event from routing further.
        /// </summary>
        void ContextMenu_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var textBlockStats = sender as TextBlock;

            var cm = textBlockStats.ContextMenu;
            cm.PlacementTarget = textBlockStats;
            cm.IsOpen = true;

            e.Handled = true;
        }

        void TbDownloadUrl_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes the popup; the key is then also checked for Return.
            if (e.Key == Key.Escape)
            {
                btnDownloadTransferCancel(null, null);
            }
            enterPressedStartDownload(sender, e);
        }

        /// <summary>
        /// Switches to the New page first, then after 500 ms hands the original drop to
        /// pageNew.FileDrop on the UI thread.
        /// </summary>
        void Main_OnDrop(object sender, DragEventArgs e)
        {
            ShowNew();
            SynoVelUtil.RunTask(delegate ()
            {
                Thread.Sleep(500);
                SynoVelUtil.RunTaskInDispachThread(() =>
                {
                    pageNew.FileDrop(sender, e);
                });
            });
        }

    }
}
