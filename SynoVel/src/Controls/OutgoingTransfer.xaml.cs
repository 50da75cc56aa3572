/*
 * Shows one outgoing upload as a card in the transfers list and drives it through an upload
 * component. One constructor restores a stored transfer, the other registers a new upload and
 * keeps the id it returns; both fill the card through PopulateData, which leaves it idle.
 * StartIdleTransfer or the start button runs UploadTransfer, which gives the uploader a progress
 * callback, a completion callback and ExceptionReceived. The progress and completion callbacks
 * push their UI changes onto the dispatcher thread. The coreStarted flag is set when an upload is
 * started and cleared when it stops, and it decides whether cancel and the start button act on the
 * live upload or on the stored entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Dorvelix;
using SynoVel.Config;
using SynoVel.Pages;
using SynoVel.Util;
using DorvelixPublicCommon;
using Humanizer;

namespace SynoVel.Controls
{
    public partial class OutgoingTransfer : TransferControl
    {
        /// <summary>
        /// One logger shared by all cards, named after this class.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Copied from every progress report; the progress icon's double-click opens the advanced
        /// throttling panel only while this is true.
        /// </summary>
        private bool udpAccelerationEnabled = false;
        /// <summary>
        /// False for a card that is idle or was restored from storage, true from the moment
        /// UploadTransfer runs until an error stops it. CancelTransfer and ButtonResume_Click
        /// branch on it.
        /// </summary>
        private bool coreStarted;
        public ColorManager ColorManager { get { return ColorManager.Instance; } }
        /// <summary>
        /// Total upload size in bytes, written by PopulateData and used for the progress text and
        /// the completion notification.
        /// </summary>
        private long TotalBytes;
        /// <summary>
        /// Each card has its own uploader instance, built with the app version string. Upload,
        /// pause, resume, cancel, throttling and speed-limit calls go through it, while creating
        /// and removing the stored transfer use static methods.
        /// </summary>
        private SolnoTia Uploader = new SolnoTia(SynoVelConfig.GetVersionString());

        /// <summary>
        /// Set by each constructor to tell a restored transfer from a new one.
        /// </summary>
        private OutgoingTransferTypeEnum OutgoingTransferType;
        /// <summary>
        /// Server-side id of the upload, passed to UploadTransferAsync and RemoveOngoingTransfer.
        /// In the new-transfer constructor it keeps its default of null when InitializeUpload
        /// throws.
        /// </summary>
        public string dorvelixCoreTransferId;

        /// <summary>
        /// Rebuilds a card from a stored transfer. coreStarted stays false, so the start button
        /// begins a fresh UploadTransfer call with the stored id.
        /// </summary>
        public OutgoingTransfer(OngoingTransfer ot)
        {
            InitializeComponent();
            OutgoingTransferType = OutgoingTransferTypeEnum.ResumedTransfer;
            dorvelixCoreTransferId = ot.DorvelixCoreTransferId;

            PopulateData(ot.To, ot.From, ot.Subject, ot.Message, ot.Files, ot.TotalTransferSize);
            // This must come after PopulateData, which writes "0 of total"; for 4,000,000 of
            // 10,000,000 bytes the label shows the sizes already sent.
            lblProgressText.Content = PublicCommonUtil.BytesToString(ot.BytesTransferred) + " of " + PublicCommonUtil.BytesToString(ot.TotalTransferSize) + " done";
            // The cast to double prevents integer division, so 4,000,000 / 10,000,000 gives 0.4
            // rather than 0.
            circleProgressControl.Progress = ((double)ot.BytesTransferred) / ot.TotalTransferSize;

            // A transfer stored as paused is shown paused. SetPaused also calls PauseTransfer on
            // this card's fresh uploader and sets the Paused status.
            if (ot.Paused.Equals(true))
            {
                SetPaused(true);
            }
        }

        /// <summary>
        /// Builds a card for a new upload. The transfer is registered on the server before the card
        /// is filled, and the returned id is stored for the later UploadTransferAsync call.
        /// </summary>
        public OutgoingTransfer(List<string> _toEmailAddresses, string _from, string _subject, string _message, int _days, bool _notify, bool _confirmation, string _transferPassword, Dictionary<string, string> _files, long _totalBytes)
        {
            InitializeComponent();
            OutgoingTransferType = OutgoingTransferTypeEnum.NewTransfer;

            // concatenate toEmailAddresses
            string toEmailAddresses = string.Empty;
            // An empty recipient list leaves an empty string, which later collapses the To row.
            // Two addresses become "a, b".
            if (_toEmailAddresses.Any())
            {
                toEmailAddresses = String.Join(", ", _toEmailAddresses);
            }

            // A failure here only shows its message. The constructor goes on and the card is still
            // built.
            try
            {
                dorvelixCoreTransferId = SolnoTia.InitializeUpload(SynoVelConfig.LoginToken, _files, toEmailAddresses, _from, _subject, _message, _notify, _confirmation, _days, _transferPassword, SynoVelConfig.Environment);
            }
            catch (Exception ex)
            {
                MessageBoxExtended.Show(ex.Message);
            }
            TotalBytes = _totalBytes;
            PopulateData(toEmailAddresses, _from, _subject, _message, _files, TotalBytes);
        }

        /// <summary>
        /// Fills the card's text fields and collapses each section whose text is empty. It then
        /// lays out the url and right panels from what stayed visible, lists the files and resets
        /// the card to its idle state.
        /// </summary>
        private void PopulateData(string _toEmailAddresses, string _from, string _subject, string _message, Dictionary<string, string> _files, long _totalBytes)
        {
            TotalBytes = _totalBytes;
            txtTo.Text = _toEmailAddresses;
            // Subjects longer than 100 characters are shortened by Humanizer's Truncate.
            lblSubject.Text = _subject.Truncate(100);
            txtMessage.Text = _message;

            if (string.IsNullOrEmpty(_toEmailAddresses))
            {
                gridTo.Visibility = Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(_subject))
            {
                gridSubject.Visibility = Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(_message))
            {
                gridMessageDetail.Visibility = Visibility.Collapsed;
            }

            // If no email, no subject. Then the download url is in top of control
            if (gridTo.Visibility == Visibility.Collapsed && gridSubject.Visibility == Visibility.Collapsed)
            {
                // With both To and Subject hidden, the download url panel moves to the top.
                spDownloadUrl.Margin = new Thickness(0, 5, 0, 0);
            }
            else
            {
                // When either row is shown, the url info label is hidden.
                lblUrlInfo.Visibility = Visibility.Collapsed;
            }

            // When To, Subject and Message are all hidden, the right panel is pushed down by 30 on
            // top of its existing top margin.
            if (gridTo.Visibility != Visibility.Visible && gridSubject.Visibility != Visibility.Visible && gridMessageDetail.Visibility != Visibility.Visible)
            {
                spRight.Margin = new Thickness(spRight.Margin.Left, spRight.Margin.Top + 30, spRight.Margin.Right, spRight.Margin.Bottom);
            }

            txtFiles.Text = "";
            // Only the values of the first 100 entries are listed. With 130 files, the box shows
            // 100 lines followed by " + 30 more files...".
            int maxFiles = 100;
            foreach (KeyValuePair<string, string> kvp in _files.Take(maxFiles))
            {
                // A newline goes before every entry except the first, so the text has no leading
                // blank line.
                if (txtFiles.Text.Length > 0)
                {
                    txtFiles.Text += Environment.NewLine;
                }
                txtFiles.Text += kvp.Value;
            }
            if (_files.Count > maxFiles)
            {
                txtFiles.Text += Environment.NewLine + " + " + (_files.Count - maxFiles) + " more files...";
            }

            // Runs after the fields are filled, so the card always ends in the Idle layout and
            // status.
            SetupUiElements();

            // Overwrites any earlier progress text with "0 of total".
            lblProgressText.Content = PublicCommonUtil.BytesToString(0) + " of " + PublicCommonUtil.BytesToString(TotalBytes) + " done";
        }

        /// <summary>
        /// Idle layout: only the start and cancel buttons are shown. Speed and time are Hidden, so
        /// they keep their space, while the url, pause button and settings are Collapsed.
        /// </summary>
        private void SetupUiElements()
        {
            btnStartResume.Visibility = Visibility.Visible;
            gridAdvancedSettings.Visibility = Visibility.Collapsed;
            spSpeed.Visibility = Visibility.Hidden;
            spDownloadUrl.Visibility = Visibility.Collapsed;
            btnPause.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Visible;
            spTime.Visibility = Visibility.Hidden;
            SetStatus(TransferStatusEnum.Idle);
        }

        /// <summary>
        /// Error callback handed to UploadTransferAsync. API errors are handled by status code; any
        /// other exception shows its message and stops the card.
        /// </summary>
        private void ExceptionReceived(Exception ex)
        {
            log.Warn("Exception occured in FilemailUdpCore", ex);

            if (ex is DorvelixPublicCommon.Api.DorvelixApiException)
            {
                DorvelixPublicCommon.Api.DorvelixApiException fae = ex as DorvelixPublicCommon.Api.DorvelixApiException;

                // An invalid token ends the session: the message is shown, then the application
                // restarts.
                if (fae.Status == DorvelixPublicCommon.Api.DorvelixApiStatusCodes.InvalidToken)
                {
                    MessageBoxExtended.Show("This account has been logged out. You need to log in again.");
                    SynoVelUtil.RestartApplication();
                }
                else if (fae.Status == DorvelixPublicCommon.Api.DorvelixApiStatusCodes.TransferDenied)
                {
                    // This is thrown when we're trying to upload a transfer that is still open in /send and is denied
                    SynoVelUtil.RunTaskInDispachThread(() => {
                        // Cancels the upload or the stored entry, drops the card from the
                        // transfers page, marks it Cancelled, then returns to the new-transfer
                        // page and shows the blocked popup.
                        CancelTransfer();
                        TransfersPage.GetInstance().RemoveTransfer(this);
                        SetStatus(TransferStatusEnum.Cancelled);
                        Main.GetInstance().ShowNew();
                        Main.GetInstance().ShowBlockedPopup();
                    });
                }
                else if (fae.Status == DorvelixPublicCommon.Api.DorvelixApiStatusCodes.TransferSizeExceedsUserMax)
                {
                    SynoVelUtil.RunTaskInDispachThread(() => {
                        var user = App.GetUser();
                        var userType = App.GetUserType();

                        // Open modal to show error
                        Main.GetInstance().ShowModalBackground(true);

                        // If the message has no newline, the popup keeps an empty title and the
                        // whole message as its content.
                        string title = "";
                        string content = fae.DorvelixErrorMessage;
                        string buttonText = "Upgrade";
                        Action buttonAction = null;

                        try
                        {
                            // Separate title and content
                            if (fae.DorvelixErrorMessage.Contains("\n"))
                            {
                                // The first line becomes the title and the third line becomes the
                                // content. "Too big\n\nPlease upgrade" gives title "Too big" and
                                // content "Please upgrade". With only two lines, such as "A\nB",
                                // the title is already set to "A" when index 2 throws. The catch
                                // logs it, and the content stays the whole message.
                                title = fae.DorvelixErrorMessage.Split('\n')[0];
                                content = fae.DorvelixErrorMessage.Split('\n')[2];
                                content = content.Replace("\n", Environment.NewLine);
                            }
                        }
                        catch (Exception ex2)
                        {
                            log.Warn("Error when setting title/content text. fae.DorvelixErrorMessage is: '" + fae.DorvelixErrorMessage + "'", ex2);
                        }

                        // The checks run in order and later matches override earlier ones, so an
                        // Enterprise business user gets the contact button. User types not matched
                        // keep "Upgrade" with no action.
                        if (userType == UserType.Free)
                        {
                            buttonText = "Start My 7-Day Free Trial";
                            buttonAction = () => { System.Diagnostics.Process.Start(SynoVelUtil.GetCurrentEnvironmentBaseUrl() + "/signup"); };
                        }
                        if (userType == UserType.Pro2 || userType == UserType.Pro || userType == UserType.Business || userType == UserType.BusinessAdmin)
                        {
                            buttonText = "Upgrade To Send This File";
                            buttonAction = () => { System.Diagnostics.Process.Start(SynoVelUtil.GetCurrentEnvironmentBaseUrl() + "/upgrade"); };
                        }
                        if (userType == UserType.Business || userType == UserType.BusinessAdmin)
                        {
                            if (user.subscription.membershipname == "Enterprise")
                            {
                                buttonText = "Contact Us!";
                                buttonAction = () => { System.Diagnostics.Process.Start("mailto:support@fileshare.example"); };
                            }
                        }

                        // Cancel transfer
                        CancelTransfer();
                        // The transfer is cancelled and removed before the size popup opens on the
                        // new-transfer page.
                        TransfersPage.GetInstance().RemoveTransfer(this);
                        SetStatus(TransferStatusEnum.Cancelled);
                        Main.GetInstance().ShowNew();
                        Main.GetInstance().pageNew.ShowSizeBlockedPopup(title, content, buttonText, buttonAction);
                    });
                }
                else if (fae.Status == DorvelixPublicCommon.Api.DorvelixApiStatusCodes.StorageQuotaFull)
                {
                    // Storage quota full
                    SynoVelUtil.RunTaskInDispachThread(() => {
                        // Open modal to show error
                        Main.GetInstance().ShowModalBackground(true);

                        // Quota errors reuse the same title and content split, but show only an OK
                        // button with no action.
                        string title = "";
                        string content = fae.DorvelixErrorMessage;
                        string buttonText = "OK";
                        Action buttonAction = null;

                        try
                        {
                            // Separate title and content
                            if (fae.DorvelixErrorMessage.Contains("\n"))
                            {
                                title = fae.DorvelixErrorMessage.Split('\n')[0];
                                content = fae.DorvelixErrorMessage.Split('\n')[2];
                                content = content.Replace("\n", Environment.NewLine);
                            }
                        }
                        catch (Exception ex2)
                        {
                            log.Warn("Error when setting title/content text. fae.DorvelixErrorMessage is: '" + fae.DorvelixErrorMessage + "'", ex2);
                        }

                        // Cancel transfer
                        CancelTransfer();
                        TransfersPage.GetInstance().RemoveTransfer(this);
                        SetStatus(TransferStatusEnum.Cancelled);
                        Main.GetInstance().ShowNew();
                        Main.GetInstance().pageNew.ShowSizeBlockedPopup(title, content, buttonText, buttonAction);
                    });
                }
                else
                {
                    // Any other API status shows its message and stops the card. The next start
                    // runs a new UploadTransfer.
                    MessageBoxExtended.Show("Error: " + fae.DorvelixErrorMessage);
                    // The upload ended with the error, so the control is stopped and gives up
                    // its place in the queue; started again, it uploads anew.
                    coreStarted = false;
                    SetStatus(TransferStatusEnum.Stopped);
                }
            }
            else
            {
                // Non-API exceptions are handled the same way as unknown API statuses.
                MessageBoxExtended.Show("Error: " + ex.Message);
                coreStarted = false;
                SetStatus(TransferStatusEnum.Stopped);
            }
        }

        /// <summary>
        /// Starts a card that is idle or restored, using the same path as the start button.
        /// </summary>
        public override void StartIdleTransfer()
        {
            UploadTransfer();
        }


        /// <summary>
        /// Marks the card as started and Transferring, then starts the asynchronous upload with
        /// three callbacks. Progress reports update the stats, completion shows the download url,
        /// and errors go to ExceptionReceived. If starting throws, the card is reset to Stopped.
        /// </summary>
        private void UploadTransfer()
        {
            coreStarted = true;
            SetStatus(TransferStatusEnum.Transferring);
            // Captured by the progress callback, so the slider load and layout switch run on the
            // first report only.
            bool firstTimeExecuted = false;
            try
            {
                Uploader.UploadTransferAsync(
                        SynoVelConfig.LoginToken,
                        dorvelixCoreTransferId,
                        (bytesUploaded, totalBytes, microsecondsToUsePerPackage, totalBandwidthEfficiency, currentBandwidthEfficiency, packetSize, bytePerSecond, udpAccelerationEnabled, operation) =>
                        {
                            // Runs on the uploader's thread before the dispatcher call. It records
                            // the transport mode and keeps the machine awake on every report.
                            this.udpAccelerationEnabled = udpAccelerationEnabled;
                            SynoVelUtil.PreventSleep();
                            // Invoke waits for the UI thread, which runs the update at Background
                            // priority.
                            this.Dispatcher.Invoke(() =>
                            {
                                if (!firstTimeExecuted)
                                {
                                    sliderThrottlingAggressiveness.Value = Uploader.GetThrottlingAggressiveness();
                                    sliderThrottelingSmoothingFactor.Value = Uploader.GetThrottlingSmoothingFactor();
                                    // The uploader's interval is divided by 1000 for the slider,
                                    // and the setters multiply it back, so 2000 shows as 2.
                                    sliderThrottlingInterval.Value = Uploader.GetThrottlingInterval() / 1000.0;
                                    spSpeed.Visibility = Visibility.Visible;
                                    spTime.Visibility = Visibility.Visible;
                                    btnPause.Visibility = Visibility.Visible;
                                    btnCancel.Visibility = Visibility.Visible;
                                    btnStartResume.Visibility = Visibility.Collapsed;
                                    firstTimeExecuted = true;
                                }
                                // Reports with zero bytes or zero total are skipped, as are
                                // reports after the status has left Transferring, for example
                                // after pause or cancel.
                                if (bytesUploaded > 0 && totalBytes > 0 && TransferStatus == TransferStatusEnum.Transferring)
                                {
                                    if (udpAccelerationEnabled)
                                    {
                                        // The tooltip shows microseconds per package converted to
                                        // milliseconds and the current efficiency as a whole
                                        // percent. For example, 1500 and 0.876 give "1.5 | 87%".
                                        circleProgressControl.ToolTip = "Files are transferred using the Filemail CORE protocol" + " | " + microsecondsToUsePerPackage/1000.0 + " | " + (int)(currentBandwidthEfficiency * 100) + "%";
                                    }
                                    else
                                    {
                                        circleProgressControl.ToolTip = "Files are transferred using HTTPS.";
                                    }
                                    
                                    btnPause.Visibility = Visibility.Visible;
                                    btnStartResume.Visibility = Visibility.Collapsed;
                                    lblProgressText.Content = PublicCommonUtil.BytesToString(bytesUploaded) + " of " + PublicCommonUtil.BytesToString(totalBytes) + " done";
                                    circleProgressControl.Progress = ((double)bytesUploaded) / totalBytes;

                                    // Seconds left are the bytes still to send divided by the
                                    // current rate, cut to whole seconds. For example, (10,000,000
                                    // - 4,000,000) / 200,000 = 30 seconds. At a rate of 0 the time
                                    // left can't be told, and the label keeps what it showed.
                                    var timespan = TimeSpan.FromSeconds((int)((1.0*totalBytes - bytesUploaded) / bytePerSecond));

                                    // The rate arrives in bytes and is shown in bits, so 200,000
                                    // B/s is formatted from 1,600,000 bits.
                                    txtSpeed.Text = PublicCommonUtil.BitsToString(bytePerSecond*8) + "/s";
                                    if (bytePerSecond > 0) lblTimeRemaining.Content = timespan.Humanize() + " remaining";

                                    // Efficiency fractions become whole percents by truncation, so
                                    // 0.876 gives 87.
                                    lblTotalBandwidthEfficiencyValue.Content = (int)(totalBandwidthEfficiency * 100) + "%";
                                    progressTotalBandwidthEfficiency.Value = (int)(totalBandwidthEfficiency * 100);
                                    lblCurrentBandwidthEfficiencyValue.Content = (int)(currentBandwidthEfficiency * 100) + "%";
                                    progressCurrentBandwidthEfficiency.Value = (int)(currentBandwidthEfficiency * 100);
                                    lblMillisecondsPerPackageValue.Content = microsecondsToUsePerPackage;

                                    progressMillisecondsPerPackage.Value = microsecondsToUsePerPackage;
                                    lblPacketSize.Content = packetSize.ToString();
                                    progressPacketSize.Value = packetSize;
                                    // When every byte is sent, the operation label is hidden and
                                    // the text switches to "X uploaded".
                                    if (bytesUploaded == totalBytes)
                                    {
                                        lblCurrentOperation.Visibility = System.Windows.Visibility.Collapsed;
                                        lblProgressText.Content = PublicCommonUtil.BytesToString(bytesUploaded) + " uploaded";
                                    }



                                }
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        },
                        (id, url) =>
                        {
                            // Completion callback: the url it receives becomes the download link
                            // shown on the card.
                            SynoVelUtil.RunTaskInDispachThread(() =>
                            {
                                btnStartResume.Visibility = Visibility.Collapsed;
                                btnPause.Visibility = Visibility.Collapsed;
                                btnCancel.ToolTip = "Remove from list";
                                spTime.Visibility = Visibility.Collapsed;
                                gridAdvancedSettings.Visibility = Visibility.Collapsed;
                                // With Complete status, the cancel button removes the card without
                                // asking, which is why its tooltip changes here.
                                SetStatus(TransferStatusEnum.Complete);
                                lblUrlInfo.Visibility = Visibility.Collapsed;
                                spDownloadUrl.Visibility = Visibility.Visible;
                                tbDownloadUrl.Text = url;

                                if (SynoVelConfig.PlaySoundWhenTransferComplete)
                                {
                                    SynoVelUtil.PlayCompleteSound();
                                }

                                string notificationText = "";
                                if (!string.IsNullOrEmpty(txtTo.Text))
                                {
                                    // Recipient text is shortened to 20 characters for the
                                    // notification.
                                    notificationText = PublicCommonUtil.BytesToString(TotalBytes) + " successfully sent to " + txtTo.Text.Truncate(20) + "! Click to view!";
                                }
                                else
                                {
                                    notificationText = PublicCommonUtil.BytesToString(TotalBytes) + " successfully uploaded! Click to view!";
                                }

                                // Clicking the taskbar notification opens the download url in the
                                // default handler.
                                Main.GetInstance().ShowTaskbarNotification(notificationText, "SynoVel", 7, System.Windows.Forms.ToolTipIcon.Info, (sender, args) => {
                                    VisitDownloadPage(null, null);
                                });

                                // Flag the "sent" page to refresh on next display, since we now have a new transfer
                                Main.GetInstance().pageSent.pendingChanges = true;

                            });
                        },
                            ExceptionReceived
                    );
            }
            catch (System.Exception e)
            {
                // The message shows the reason the start failed.
                MessageBoxExtended.Show(e.Message);
                // The upload never started: the control is stopped, and Play starts it again.
                coreStarted = false;
                SetStatus(TransferStatusEnum.Stopped);
                return;
            }
            // Once the call returns, the control counts as transferring and the start button is
            // hidden.
            SetStatus(TransferStatusEnum.Transferring);
            // Hidden, not Collapsed, so the button keeps its layout space.
            btnStartResume.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Pausing calls the uploader first, then clears the live stats and shows the start button
        /// as "Resume". Resuming restores the running layout before calling ResumeTransfer and
        /// leaves the status to the caller.
        /// </summary>
        internal void SetPaused(bool paused)
        {
            if (paused)
            {
                Uploader.PauseTransfer();
                btnPause.Visibility = Visibility.Collapsed;
                btnStartResume.Visibility = Visibility.Visible;
                btnStartResume.ToolTip = "Resume the transfer";
                // Stats are cleared so old speed and time values are not shown while paused.
                txtSpeed.Text = "";
                lblTimeRemaining.Content = "";
                lblCurrentOperation.Content = "";
                lblTotalBandwidthEfficiencyValue.Content = "";
                lblCurrentBandwidthEfficiencyValue.Content = "";
                lblMillisecondsPerPackageValue.Content = "";
                spTime.Visibility = Visibility.Hidden;
                spSpeed.Visibility = Visibility.Hidden;
                SetStatus(TransferStatusEnum.Paused);
            }
            else // Continue
            {
                btnStartResume.Visibility = Visibility.Collapsed;
                btnPause.Visibility = Visibility.Visible;
                spTime.Visibility = Visibility.Visible;
                spSpeed.Visibility = Visibility.Visible;
                Uploader.ResumeTransfer();
            }
        }

        /// <summary>
        /// Removes the stored entry for a transfer this card never started, or cancels the live
        /// upload. Callers remove the card and set Cancelled afterward.
        /// </summary>
        internal void CancelTransfer()
        {
            // An idle transfer, or a restored paused one, was never started by this uploader, so
            // its stored ongoing-transfer entry is removed instead of cancelling an active upload.
            if (!coreStarted)
            {
                SolnoTia.RemoveOngoingTransfer(dorvelixCoreTransferId);
            }
            else
            {
                Uploader.CancelTransfer();
            }
        }

        /// <summary>
        /// The status property changes at once, but the label is updated on the dispatcher. The
        /// label reads TransferStatus when it runs, so it shows the latest status, with
        /// Transferring displayed as "Uploading".
        /// </summary>
        private void SetStatus(TransferStatusEnum status)
        {
            TransferStatus = status;

            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                if (status == TransferStatusEnum.Transferring)
                {
                    lblCurrentOperation.Content = "Uploading";
                }
                else
                {
                    lblCurrentOperation.Content = TransferStatus.ToString();
                }
            });
        }

        private void ButtonPause_Click(object sender, MouseButtonEventArgs e)
        {
            SetPaused(true);
        }

        private void ButtonResume_Click(object sender, MouseButtonEventArgs e)
        {
            // The same button starts an idle transfer (or a restored paused one) and resumes a
            // paused one. A start sets its own status; a resume ends as Transferring.
            if (!coreStarted)
            {
                StartIdleTransfer();
            }
            else
            {
                SetPaused(false);
                SetStatus(TransferStatusEnum.Transferring);
            }
        }

        /// <summary>
        /// A completed card is removed from its parent panel without a prompt. Any other card asks
        /// for confirmation and only cancels on Yes.
        /// </summary>
        private void ButtonCancel_Click(object sender, MouseButtonEventArgs e)
        {
            if (TransferStatus == TransferStatusEnum.Complete)
            {
                (this.Parent as StackPanel).Children.Remove(this);
                return;
            }

            if (MessageBoxExtended.Show(Window.GetWindow(this), "Are you sure you want to cancel this transfer?", "SynoVel", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                CancelTransfer();
                TransfersPage.GetInstance().RemoveTransfer(this);
                SetStatus(TransferStatusEnum.Cancelled);
            }
        }

        /// <summary>
        /// Fires when a drag ends, not on every value change, and passes the slider value to the
        /// uploader.
        /// </summary>
        private void SliderThrottlingAggressiveness_OnValueChanged(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (Uploader != null)
            {
                Uploader.SetThrottlingAggressiveness(sliderThrottlingAggressiveness.Value);
            }
        }

        private void SliderThrottlingInterval_OnValueChanged(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (Uploader != null)
            {
                // Seconds on the slider become milliseconds. The int cast drops fractions first,
                // so 2.7 sends 2000.
                Uploader.SetThrottlingInterval((int)sliderThrottlingInterval.Value * 1000);
            }
        }

        private void SliderTorottelingSmoothingFactor_OnValueChanged(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (Uploader != null)
            {
                // Sends the smoothing factor to the uploader once the drag ends.
                Uploader.SetThrottlingSmoothingFactor(sliderThrottelingSmoothingFactor.Value);
            }
        }

        private void BtnSettings_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            gridAdvancedSettings.Visibility = gridAdvancedSettings.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Resets the three sliders to their configured defaults, then pushes them to the uploader.
        /// The interval is converted to milliseconds in the same way as the slider handler.
        /// </summary>
        private void BtnResetAdvanced_OnClick(object sender, RoutedEventArgs e)
        {
            sliderThrottlingAggressiveness.Value = SynoVelConfig.DefaultThrottlingAggressiveness; 
            sliderThrottelingSmoothingFactor.Value = SynoVelConfig.DefaultThrottlingSmoothingFactor; 
            sliderThrottlingInterval.Value = SynoVelConfig.DefaultThrottlingInterval; 
            if (Uploader != null)
            {
                Uploader.SetThrottlingAggressiveness(sliderThrottlingAggressiveness.Value);
                Uploader.SetThrottlingSmoothingFactor(sliderThrottelingSmoothingFactor.Value);
                Uploader.SetThrottlingInterval((int)sliderThrottlingInterval.Value * 1000);
            }
        }

        private void VisitDownloadPage(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(tbDownloadUrl.Text);
        }

        private void ImageAwesome_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click during an accelerated upload, with the panel closed, opens
            // advanced settings. Any other click closes the panel.
            if (e.ClickCount == 2 && udpAccelerationEnabled && gridAdvancedSettings.Visibility == Visibility.Collapsed)
            {
                gridAdvancedSettings.Visibility = Visibility.Visible;
            }
            else
            {
                gridAdvancedSettings.Visibility = Visibility.Collapsed;
            }
        }

        private void BtnOpenUrl_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(tbDownloadUrl.Text);
        }

        private void BtnCopyToClipboard_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.SetText(tbDownloadUrl.Text);
                Main.GetInstance().SetTaskbarMessage("URL copied to clipboard!");
            }
            catch (Exception ex)
            {
                log.Error("Unable to copy URL to clipboard", ex);
            }
        }

        private void TbDownloadUrl_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click selects the whole url for copying.
            tbDownloadUrl.SelectionStart = 0;
            tbDownloadUrl.SelectionLength = tbDownloadUrl.Text.Length;
        }

        private void BtnToggleDetails(object sender, MouseButtonEventArgs e)
        {
            // Swaps the show and hide buttons and shows or collapses the details panel.
            if (btnShowDetails.Visibility == Visibility.Visible)
            {
                btnShowDetails.Visibility = Visibility.Hidden;
                btnHideDetails.Visibility = Visibility.Visible;
                spDetails.Visibility = Visibility.Visible;
            }
            else
            {
                btnHideDetails.Visibility = Visibility.Hidden;
                btnShowDetails.Visibility = Visibility.Visible;
                spDetails.Visibility = Visibility.Collapsed;
            }
        }

        private void TxtSpeed_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the speed label's context menu at the label. Handled stops the click from
            // bubbling further.
            TextBlock txtBlock = sender as TextBlock;
            ContextMenu contextMenu = txtBlock.ContextMenu;
            contextMenu.PlacementTarget = txtBlock;
            contextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Resets every menu item to normal weight, then bolds any item whose name gives the
        /// requested bytes-per-second value. Without an argument it only clears the bold state.
        /// </summary>
        private void UpdateUploadSpeedContextMenu(long? valueToSetActive = null)
        {
            foreach(var item in txtSpeed.ContextMenu.Items)
            {
                if (item is MenuItem)
                {
                    MenuItem menuItem = (item as MenuItem);
                    menuItem.FontWeight = FontWeights.Normal;

                    if (valueToSetActive.HasValue)
                    {
                        // The item name after its first two characters is read as an integer and
                        // divided by 8, giving bytes per second. For example, a tail of 8000 gives
                        // 1000.
                        var candidate = int.Parse(menuItem.Name.Substring(2)) / 8;
                        if (candidate == valueToSetActive.Value)
                        {
                            menuItem.FontWeight = FontWeights.Bold;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears the bold state, bolds the clicked item and applies its limit to the uploader.
        /// </summary>
        private void SetUploadLimitClickHandler(object sender, RoutedEventArgs e)
        {
            UpdateUploadSpeedContextMenu();
            (sender as MenuItem).FontWeight = FontWeights.Bold;
            MenuItem mi = (sender as MenuItem);
            Console.WriteLine(mi.Name);
            // Uses the same name-to-rate rule as the menu update, so a tail of 8000 sets a limit
            // of 1000 bytes per second.
            long uploadSpeedInBytesPerSec = int.Parse(mi.Name.Substring(2)) / 8;

            log.Info("Setting upload limit to " +uploadSpeedInBytesPerSec + " bytes per sec");
            Uploader.SetUploadLimit(uploadSpeedInBytesPerSec);
        }
    }
}
