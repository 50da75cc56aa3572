/*
 * Shows one transfer in the transfers list and drives its download through a core downloader owned
 * by this control. A new transfer from the server gets a core transfer id from the core's
 * initialise call, while a restored ongoing transfer brings its id, byte counts and paused flag
 * with it; both constructors then fill the labels through PopulateData. The first Start or Resume
 * press calls StartIdleTransfer, which hands the core three callbacks (progress, completion and
 * error), and each one updates the controls on the dispatcher thread. Later Pause and Resume
 * presses only pause or resume the same core downloader. TransferStatus is set at once on the
 * calling thread, and the button handlers and the progress callback read it to pick their path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SynoVel.Config;
using SynoVel.Pages;
using SynoVel.Util;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Api;
using DorvelixPublicCommon.Api.Dto.Entities;
using Humanizer;
using log4net;

namespace SynoVel.Controls
{
    /// <summary>
    /// Interaction logic for IncomingTransfer.xaml
    /// </summary>
    public partial class IncomingTransfer : TransferControl
    {
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ColorManager ColorManager => ColorManager.Instance;

        /// <summary>
        /// Owned by this control alone, so pause, resume, cancel, throttling and download-limit
        /// calls only reach the download this control started.
        /// </summary>
        private Dorvelix.SolnoTia CoreDownloader = new Dorvelix.SolnoTia(SynoVelConfig.GetVersionString());

        /// <summary>
        /// Folder the download writes to; it is opened by the completion notification and by the
        /// open-folder button.
        /// </summary>
        private string savePathOnDisk;
        private string trackId;
        private string password;
        /// <summary>
        /// Full size in bytes; the completion callback uses it for the final text instead of the
        /// last progress values.
        /// </summary>
        private long TotalTransferSize;
        private IncomingTransferTypeEnum IncomingTransferType;

        /// <summary>
        /// Id used by the core for this download; StartIdleTransfer passes it to the downloader,
        /// and cancelling an idle transfer uses it to remove the stored entry.
        /// </summary>
        public string dorvelixCoreTransferId;
        public string serverTransferId;

        private SentOrReceivedTransferEnum sentOrReceived;
        /// <summary>
        /// Set to true only in StartIdleTransfer; while false, Resume starts the download rather
        /// than resuming it, and Cancel removes the stored entry instead of cancelling the core.
        /// </summary>
        private bool coreStarted;

        /// <summary>
        /// Sets up a transfer that has never been started. The core download is initialised here
        /// but not started until the user presses Start. If initialisation fails, only the error
        /// message is shown, and dorvelixCoreTransferId stays null.
        /// </summary>
        public IncomingTransfer(Transfer transfer, string _trackId, string _password, string _savePathOnDisk, SentOrReceivedTransferEnum _sentOrReceived)
        {
            InitializeComponent();
            IncomingTransferType = IncomingTransferTypeEnum.NewTransfer;
            savePathOnDisk = _savePathOnDisk;
            trackId = _trackId;
            password = _password;
            sentOrReceived = _sentOrReceived;

            TotalTransferSize = transfer.size.Value;
            serverTransferId = transfer.id;
            try
            {
                dorvelixCoreTransferId = Dorvelix.SolnoTia.InitializeDownload(SynoVelConfig.LoginToken, transfer.id, new List<string>(), _savePathOnDisk, _trackId, _password, SynoVelConfig.Environment);
            }
            catch (Exception e)
            {
                MessageBoxExtended.Show(e.Message);
            }

            // The recipient list is joined with commas, for example two recipients give "a, b";
            // PopulateData only shows it when the transfer is not a received one.
            var to = "";
            if (transfer.to.Any())
            {
                to = string.Join(", ", transfer.to);
            }
            // Files are keyed by file id, so ToDictionary throws if two entries share an id.
            // Progress starts at zero bytes.
            PopulateData(to, transfer.from, transfer.subject, transfer.message, transfer.files.ToDictionary(x => x.fileid, x => x.filename), transfer.size.Value, transfer.url);
        }

        /// <summary>
        /// Rebuilds a transfer that the core kept from earlier; coreStarted stays false, so the
        /// first Resume press goes through StartIdleTransfer.
        /// </summary>
        public IncomingTransfer(Dorvelix.OngoingTransfer ot)
        {
            InitializeComponent();
            IncomingTransferType = IncomingTransferTypeEnum.ResumedTransfer;
            dorvelixCoreTransferId = ot.DorvelixCoreTransferId;
            serverTransferId = ot.ServerTransferId;
            TotalTransferSize = ot.TotalTransferSize;
            savePathOnDisk = ot.DownloadPathOnDisk;
            sentOrReceived = SentOrReceivedTransferEnum.Received;

            PopulateData(ot.To, ot.From, ot.Subject, ot.Message, ot.Files, ot.TotalTransferSize, ot.DownloadUrl);
            // Set after PopulateData, because PopulateData resets the progress text to zero bytes.
            lblProgressText.Content = PublicCommonUtil.BytesToString(ot.BytesTransferred) + " of " + PublicCommonUtil.BytesToString(ot.TotalTransferSize) + " done";

            // A restored paused transfer is shown as paused, and SetPaused also calls
            // PauseTransfer on the downloader.
            if (ot.Paused.Equals(true))
            {
                SetPaused(true);
            }
        }

        /// <summary>
        /// SetupUIElements runs first, so every later visibility change made here overrides its
        /// defaults.
        /// </summary>
        private void PopulateData(string _to, string _from, string _subject, string _message, Dictionary<string, string> _files, long _totalTransferSize, string transferUrl)
        {
            SetupUIElements();

            // Humanizer shortens long subjects to 100 characters for the label.
            lblSubject.Text = _subject.Truncate(100);
            txtMessage.Text = _message;
            tbDownloadUrl.Text = transferUrl;

            // A received transfer shows its sender and a sent one shows its recipients, both in
            // the same row under a matching caption.
            if (sentOrReceived == SentOrReceivedTransferEnum.Received)
            {
                lblFrom.Text = _from;
                lblFromLegend.Text = "From:";
            }
            else
            {
                lblFrom.Text = _to;
                lblFromLegend.Text = "To:";
            }

            // Checked after the choice above, so the row hides whenever the chosen sender or
            // recipient text is empty.
            if (String.IsNullOrEmpty(lblFrom.Text))
            {
                gridFrom.Visibility = Visibility.Collapsed;
            }
            if (String.IsNullOrEmpty(_subject))
            {
                gridSubject.Visibility = Visibility.Collapsed;
            }
            if (String.IsNullOrEmpty(_message))
            {
                gridMessageDetail.Visibility = Visibility.Collapsed;
            }
            // When the sender, subject and message rows are all hidden, the right-hand panel is
            // moved 30 units down.
            if (gridFrom.Visibility != Visibility.Visible && gridSubject.Visibility != Visibility.Visible && gridMessageDetail.Visibility != Visibility.Visible)
            {
                spRight.Margin = new Thickness(spRight.Margin.Left, spRight.Margin.Top + 30, spRight.Margin.Right, spRight.Margin.Bottom);
            }

            txtFiles.Text = "";
            // Only the first 100 names are listed; for 130 files the text ends with " + 30 more
            // files...".
            int filesToShowMax = 100;
            foreach (var file in _files.Take(filesToShowMax))
            {
                // A newline goes only between names, so the text has no leading blank line.
                if (txtFiles.Text.Length > 0)
                {
                    txtFiles.Text += Environment.NewLine;
                }
                txtFiles.Text += file.Value;
            }

            if (_files.Count > filesToShowMax)
            {
                txtFiles.Text += Environment.NewLine + " + " + (_files.Count - filesToShowMax) + " more files...";
            }



            lblProgressText.Content = PublicCommonUtil.BytesToString(0) + " of " + PublicCommonUtil.BytesToString(_totalTransferSize) + " done";

        }

        /// <summary>
        /// Puts the buttons and panels into their state before any download: Start shown, Pause,
        /// speed and time hidden, advanced settings collapsed, and the status set to Idle.
        /// </summary>
        private void SetupUIElements()
        {
            btnStartResume.Visibility = Visibility.Visible;
            btnPause.Visibility = Visibility.Hidden;
            spSpeed.Visibility = Visibility.Hidden;
            spTime.Visibility = Visibility.Hidden;
            gridAdvancedSettings.Visibility = Visibility.Collapsed;
            btnPause.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Visible;
            spTime.Visibility = Visibility.Hidden;
            SetStatus(TransferStatusEnum.Idle);
        }

        /// <summary>
        /// TransferStatus changes at once on the caller's thread, while the progress circle and
        /// caption are updated through the dispatcher. The circle is hidden only for Stopped, and
        /// the caption reads "Downloading" for Transferring and the enum name for any other status.
        /// </summary>
        private void SetStatus(TransferStatusEnum status)
        {
            TransferStatus = status;
            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                circleProgressControl.Visibility = status == TransferStatusEnum.Stopped ? Visibility.Collapsed : Visibility.Visible;
                lblCurrentOperation.Content = status == TransferStatusEnum.Transferring ? "Downloading" : TransferStatus.ToString();

            });
        }

        /// <summary>
        /// Pausing stops the core and clears the speed, time and caption, which stay hidden until
        /// the next resume. Resuming shows them again, resumes the core and sets Transferring, so
        /// progress callbacks redraw again.
        /// </summary>
        internal void SetPaused(bool paused)
        {
            if (paused)
            {
                CoreDownloader.PauseTransfer();
                btnPause.Visibility = Visibility.Collapsed;
                btnStartResume.Visibility = Visibility.Visible;
                btnStartResume.ToolTip = "Resume the transfer";
                txtSpeed.Text = "";
                lblTimeRemaining.Content = "";
                lblCurrentOperation.Content = "";
                spTime.Visibility = Visibility.Hidden;
                spSpeed.Visibility = Visibility.Hidden;
                SetStatus(TransferStatusEnum.Paused);
            }
            else
            {
                btnStartResume.Visibility = Visibility.Collapsed;
                btnPause.Visibility = Visibility.Visible;
                spTime.Visibility = Visibility.Visible;
                spSpeed.Visibility = Visibility.Visible;
                CoreDownloader.ResumeTransfer();
                SetStatus(TransferStatusEnum.Transferring);
            }
        }

        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            SetPaused(true);
        }

        /// <summary>
        /// Every path sets Transferring first, before starting or resuming the core.
        /// </summary>
        private void ButtonResume_Click(object sender, RoutedEventArgs e)
        {
            // Idle and Stopped transfers, and a restored paused one, have no running download, so
            // a new one is started. A paused transfer only needs the core resumed.
            if (TransferStatus == TransferStatusEnum.Stopped || !coreStarted)
            {
                SetStatus(TransferStatusEnum.Transferring);
                StartIdleTransfer();
            }
            else
            {
                SetStatus(TransferStatusEnum.Transferring);
                SetPaused(false);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // A finished transfer is only taken off its parent panel, with no question asked and
            // no call to the core.
            if (TransferStatus == TransferStatusEnum.Complete)
            {
                (Parent as StackPanel).Children.Remove(this);
            }
            else if (MessageBoxExtended.Show(Window.GetWindow(this), "Are you sure you want to cancel this transfer?", "SynoVel",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // The core is cancelled before the control is removed from the transfers page, so
                // no further callbacks drive the download. An idle download was never given to this
                // downloader, so its stored ongoing-transfer entry is removed instead.
                if (!coreStarted)
                {
                    Dorvelix.SolnoTia.RemoveOngoingTransfer(dorvelixCoreTransferId);
                }
                else
                {
                    CoreDownloader.CancelTransfer();
                }
                TransfersPage.GetInstance().RemoveTransfer(this);
                // The status is set to Cancelled after removal, so any progress callback still
                // queued fails the Transferring check and draws nothing.
                SetStatus(TransferStatusEnum.Cancelled);
            }
        }

        /// <summary>
        /// The hover colour goes on the first child of the hovered grid, which is cast to an
        /// ImageAwesome icon.
        /// </summary>
        private void BtnMouseEnter(object sender, MouseEventArgs e)
        {
            ((sender as Grid).Children[0] as FontAwesome.WPF.ImageAwesome).Foreground = ColorManager.ButtonBackgroundColor;
        }

        /// <summary>
        /// On leave the icon returns to the fixed grey "#777".
        /// </summary>
        private void BtnMouseLeave(object sender, MouseEventArgs e)
        {
            ((sender as Grid).Children[0] as FontAwesome.WPF.ImageAwesome).Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#777");
        }

        /// <summary>
        /// Marks the core as started and starts the download with three callbacks.
        /// firstTimeExecuted is local to each call, so every start fetches the throttling values
        /// again on its first progress report.
        /// </summary>
        public override void StartIdleTransfer()
        {
            bool firstTimeExecuted = false;
            coreStarted = true;
            SetStatus(TransferStatusEnum.Transferring);
            this.CoreDownloader.DownloadTransferAsync(SynoVelConfig.LoginToken, dorvelixCoreTransferId, delegate (long bytesUploaded, long totalBytes, double microsecondsToUsePerPackage, double totalBandwidthEfficiency, double currentBandwidthEfficiency, int packetSize, long bytePerSecond, bool udpAccelerationEnabled, string operation)
            {
                // Sleep is prevented again on every progress report, for as long as reports
                // arrive.
                SynoVelUtil.PreventSleep();
                SynoVelUtil.RunTaskInDispachThread(() =>
                    {
                        // The first report loads the sliders from the core, with the interval
                        // turned from milliseconds to seconds (2000 shows as 2), and switches the
                        // buttons to their running state.
                        if (!firstTimeExecuted)
                        {
                            // I.e. you want to fetch the speeds and set default values
                            this.sliderThrottlingAggressiveness.Value = this.CoreDownloader.GetThrottlingAggressiveness();
                            this.sliderThrottelingSmoothingFactor.Value = this.CoreDownloader.GetThrottlingSmoothingFactor();
                            this.sliderThrottlingInterval.Value = this.CoreDownloader.GetThrottlingInterval() / 1000.0;
                            spSpeed.Visibility = Visibility.Visible;
                            spTime.Visibility = Visibility.Visible;
                            btnPause.Visibility = Visibility.Visible;
                            btnCancel.Visibility = Visibility.Visible;
                            btnStartResume.Visibility = Visibility.Collapsed;
                            firstTimeExecuted = true;
                        }
                        // Reports with zero bytes or zero total, or that arrive while the status
                        // is not Transferring (for example just after Pause), leave the display as
                        // it is.
                        if (bytesUploaded > 0 && totalBytes > 0 && TransferStatus == TransferStatusEnum.Transferring)
                        {
                            if (udpAccelerationEnabled)
                            {
                                // The tooltip shows the package time divided by 1000 and the
                                // current efficiency as a whole percent, for example 0.873 shows
                                // as 87%.
                                this.circleProgressControl.ToolTip = "Files are transferred using the Filemail CORE protocol | " + (1.0 * microsecondsToUsePerPackage) / 1000 + " | " + (int)(currentBandwidthEfficiency * 100) + "%";
                            }
                            else
                            {
                                this.circleProgressControl.ToolTip = "Files are transferred using HTTPS.";
                            }

                            this.btnPause.Visibility = Visibility.Visible;
                            this.btnStartResume.Visibility = Visibility.Collapsed;
                            this.lblProgressText.Content = PublicCommonUtil.BytesToString(bytesUploaded) + " of " + PublicCommonUtil.BytesToString(totalBytes) + " done";
                            // Progress is a fraction from 0 to 1, for example 25 MB of 100 MB
                            // gives 0.25.
                            this.circleProgressControl.Progress = (bytesUploaded * 1.0) / totalBytes;
                            // Seconds left are the remaining bytes divided by the current rate,
                            // truncated to a whole number. For example 50 MB left at 1 MB/s gives
                            // 50 seconds. At a rate of 0 the time left can't be told, and the
                            // label keeps what it showed.
                            TimeSpan timeSpan = TimeSpan.FromSeconds((int)(1.0 * (totalBytes - bytesUploaded) / bytePerSecond));
                            // The speed is shown in bits, so 125,000 bytes per second is formatted
                            // from 1,000,000 bits.
                            this.txtSpeed.Text = PublicCommonUtil.BitsToString(bytePerSecond * 8) + "/s";
                            if (bytePerSecond > 0) this.lblTimeRemaining.Content = timeSpan.Humanize() + " remaining";
                            // Efficiency values are fractions scaled to whole percents, with the
                            // digits after the point cut off, for both the labels and the bars.
                            this.lblTotalBandwidthEfficiencyValue.Content = (int)(totalBandwidthEfficiency * 100) + "%";
                            this.progressTotalBandwidthEfficiency.Value = (int)(totalBandwidthEfficiency * 100);
                            this.lblCurrentBandwidthEfficiencyValue.Content = (int)(currentBandwidthEfficiency * 100) + "%";
                            this.progressCurrentBandwidthEfficiency.Value = (int)(currentBandwidthEfficiency * 100);
                            this.lblMillisecondsPerPackageValue.Content = microsecondsToUsePerPackage;
                            this.progressMillisecondsPerPackage.Value = microsecondsToUsePerPackage;
                            this.lblPacketSize.Content = packetSize.ToString();
                            this.progressPacketSize.Value = packetSize;
                            // When every byte has arrived, the caption hides and the text shows
                            // only the total.
                            if (bytesUploaded == totalBytes)
                            {
                                this.lblCurrentOperation.Visibility = Visibility.Collapsed;
                                this.lblProgressText.Content = PublicCommonUtil.BytesToString(bytesUploaded) + " uploaded";
                            }
                        }
                    });
            }, delegate
            {
                // Completion sets Complete, which makes Cancel act as "Remove from list", hides
                // Pause and Resume, fills the circle and shows the open-folder button.
                SynoVelUtil.RunTaskInDispachThread(() =>
                {
                    SetStatus(TransferStatusEnum.Complete);
                    btnPause.Visibility = Visibility.Hidden;
                    btnStartResume.Visibility = Visibility.Hidden;
                    btnCancel.ToolTip = "Remove from list";
                    this.circleProgressControl.Progress = 1;
                    this.btnOpenFolder.Visibility = Visibility.Visible;
                    spTime.Visibility = Visibility.Collapsed;
                    this.lblCurrentOperation.Visibility = Visibility.Collapsed;
                    this.lblProgressText.Content = PublicCommonUtil.BytesToString(TotalTransferSize) + " downloaded";
                    String toastMsg = PublicCommonUtil.BytesToString(TotalTransferSize) + " successfully downloaded! Click to open folder!";
                    // Clicking the notification opens the save folder without the existence check
                    // that the open-folder button makes.
                    Main.GetInstance().ShowTaskbarNotification(toastMsg, "SynoVel", 7, System.Windows.Forms.ToolTipIcon.Info, (sender, args) =>
                    {
                        Process.Start(savePathOnDisk);
                    });
                });
            }, delegate (Exception ex)
            {
                // Errors are logged first, then reported on the dispatcher thread.
                log.Warn("Exception occured in FilemailUdpCore", ex);
                SynoVelUtil.RunTaskInDispachThread(() =>
                {
                    // An API exception shows its own message box; any other error shows one box
                    // of its own.
                    if (ex is DorvelixApiException)
                    {
                        var apiException = ex as DorvelixApiException;
                        // A logged-out account cannot go on, so the application is restarted after
                        // the message.
                        if (apiException.Status == DorvelixApiStatusCodes.NoUserLoggedIn)
                        {
                            System.Windows.Forms.MessageBox.Show("This account has been logged out. You need to log in again.");
                            SynoVelUtil.RestartApplication();
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("Error: " + apiException.DorvelixErrorMessage);
                        }
                    }
                    else if (ex.Message.Contains("Not enough free space"))
                    {
                        MessageBoxExtended.Show("Not enough free space to save transfer to " + savePathOnDisk);
                        SetStatus(TransferStatusEnum.Stopped);
                    }
                    else
                    {
                        MessageBoxExtended.Show("Error: " + ex.Message);
                    }
                    // Every error path ends here: the status becomes Stopped, so the next Resume
                    // press starts the download again through StartIdleTransfer, and the core is
                    // paused.
                    SetStatus(TransferStatusEnum.Stopped);
                    CoreDownloader.PauseTransfer();

                });
            });
        }

        /// <summary>
        /// Runs when a slider drag completes, not on each value change, and sends the new
        /// aggressiveness to the core.
        /// </summary>
        private void SliderThrottlingAggressiveness_OnValueChanged(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (this.CoreDownloader != null)
            {
                this.CoreDownloader.SetThrottlingAggressiveness(this.sliderThrottlingAggressiveness.Value);
            }
        }

        private void SliderThrottlingInterval_OnValueChanged(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (this.CoreDownloader != null)
            {
                // The slider value is cut to whole seconds before scaling to milliseconds, so 2.5
                // is sent as 2000.
                this.CoreDownloader.SetThrottlingInterval((int)this.sliderThrottlingInterval.Value * 1000);
            }
        }

        private void SliderTorottelingSmoothingFactor_OnValueChanged(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (this.CoreDownloader != null)
            {
                // Sends the smoothing factor to the core when its slider drag completes.
                this.CoreDownloader.SetThrottlingSmoothingFactor(this.sliderThrottelingSmoothingFactor.Value);
            }
        }

        /// <summary>
        /// The folder opens only if it exists; otherwise a message names the missing path.
        /// Exceptions from opening it are only logged.
        /// </summary>
        private void BtnOpenFolder_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Directory.Exists(savePathOnDisk))
                {
                    Process.Start(savePathOnDisk);
                }
                else
                {
                    log.Warn("MessageBox.Show(\"Error: Directory " + savePathOnDisk + " does not exist.\");");
                    System.Windows.Forms.MessageBox.Show("Error: Directory " + savePathOnDisk + " does not exist.");
                }
            }
            catch (Exception exception)
            {
                log.Warn("Exception occured in FilemailUdpCore when opening directory " + savePathOnDisk, exception);
            }
        }

        /// <summary>
        /// Shows or hides the details panel based on which of the two toggle buttons is visible,
        /// then swaps the two buttons.
        /// </summary>
        private void BtnToggleDetails(object sender, MouseButtonEventArgs e)
        {
            if (this.btnShowDetails.Visibility == Visibility.Visible)
            {
                this.btnShowDetails.Visibility = Visibility.Hidden;
                this.btnHideDetails.Visibility = Visibility.Visible;
                this.spDetails.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnHideDetails.Visibility = Visibility.Hidden;
                this.btnShowDetails.Visibility = Visibility.Visible;
                this.spDetails.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Opens the speed text's context menu on a mouse-up over the text, placed at the text, and
        /// marks the event handled so it goes no further.
        /// </summary>
        private void TxtSpeed_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock fe = sender as TextBlock;
            ContextMenu cm = fe.ContextMenu;
            cm.PlacementTarget = fe;
            cm.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// All menu items are reset to normal weight before the clicked one is made bold, so one
        /// item at most is bold after a click.
        /// </summary>
        private void SetDownloadLimitClickHandler(object sender, RoutedEventArgs e)
        {
            UpdateDownloadSpeedContextMenu();
            (sender as MenuItem).FontWeight = FontWeights.Bold;

            MenuItem item = sender as MenuItem;

            Console.WriteLine(item.Name);
            // The limit comes from the item's name: the text after its first two characters is
            // parsed as bits per second and divided by 8, so digits 8000000 give 1,000,000 bytes
            // per second. A name without digits there makes Int32.Parse throw.
            long downloadLimit = Int32.Parse(item.Name.Substring(2)) / 8;
            log.Info("Setting download limit to " + downloadLimit + " bytes per sec");
            this.CoreDownloader.SetDownloadLimit(downloadLimit);
        }


        /// <summary>
        /// Entries that are not MenuItems, such as separators, are skipped. With no value every
        /// item becomes normal weight; with a value, the item whose decoded byte rate matches is
        /// made bold.
        /// </summary>
        private void UpdateDownloadSpeedContextMenu(Int64? valueToSetActive = null)
        {
            foreach (var item in txtSpeed.ContextMenu.Items)
            {
                if (item is MenuItem)
                {
                    MenuItem mi = item as MenuItem;
                    mi.FontWeight = FontWeights.Normal;
                    if (valueToSetActive != null)
                    {
                        if (Int32.Parse(mi.Name.Substring(2)) / 8 == valueToSetActive)
                        {
                            mi.FontWeight = FontWeights.Bold;
                        }
                    }
                }

            }
        }

        private void BtnOpenUrl_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Hands the shown URL to the shell, which opens it with its default handler.
            System.Diagnostics.Process.Start(tbDownloadUrl.Text);
        }

        private void BtnCopyToClipboard_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clipboard access can throw, for example when another process holds the
                // clipboard, so failures are only logged and no taskbar message is shown.
                System.Windows.Clipboard.SetText(tbDownloadUrl.Text);
                Main.GetInstance().SetTaskbarMessage("URL copied to clipboard!", false, 5000);
            }
            catch (Exception ex)
            {
                log.Error("Unable to copy URL to clipboard", ex);
            }
        }

        private void TbDownloadUrl_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click selects the whole URL for copying.
            tbDownloadUrl.SelectionStart = 0;
            tbDownloadUrl.SelectionLength = tbDownloadUrl.Text.Length;
        }
    }
}
