/*
 * Polls the server for received transfers on a background loop every 30 seconds and hands each
 * result to the UI thread, which adds the items and may start automatic downloads on the Transfers
 * page. A one-second DispatcherTimer and each poll both call FollowDownloads, which copies each
 * tracked download's status onto its Inbox item. The downloads map is read and written only in
 * UI-thread work (the dispatched poll result and the timer ticks), so it needs no lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Connector;
using log4net;
using SynoVel.Config;
using SynoVel.Controls;
using SynoVel.Util;

namespace SynoVel.Pages
{
    /// <summary>
    /// The transfers the user has received, looked for every 30 seconds. With the automatic
    /// download on (Settings), new received transfers are downloaded on the Transfers page into
    /// the configured folder, and each item's status follows its download.
    /// </summary>
    public partial class Inbox : TransferListPage
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly TimeSpan LookInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Keyed by server transfer id; an entry stays until its download completes or is
        /// cancelled, so later polls neither start a second download for it nor count it as new.
        /// </summary>
        private readonly Dictionary<string, IncomingTransfer> downloads = new Dictionary<string, IncomingTransfer>();

        public Inbox()
        {
            InitializeComponent();
            // The loop never ends; LookForNewTransfers catches its own exceptions, so a failed
            // poll does not stop later polls.
            SynoVelUtil.RunTask(() =>
            {
                while (true)
                {
                    LookForNewTransfers();
                    Thread.Sleep(LookInterval);
                }
            });
            // A DispatcherTimer ticks on the UI thread, the same thread that fills downloads, so
            // FollowDownloads never races the poll result.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (sender, e) => FollowDownloads();
            timer.Start();
        }

        protected override StackPanel ItemHolder { get { return spTransfers; } }

        protected override StackPanel DetailsHolder { get { return spDetails; } }

        protected override TransferType ItemType { get { return TransferType.Incoming; } }

        protected override List<Transfer> GetTransfersFromServer()
        {
            return ApiTransferReceivedGet.Invoke(SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment()).transfers;
        }

        /// <summary>
        /// For a logged-in user who has the Inbox: fetches the received transfers and adds the new
        /// ones to the list. For a Business user or higher with the automatic download on, the
        /// company's are fetched for an admin who chose all users, and a download is started for
        /// each new one, or a download already on the Transfers page is followed.
        /// </summary>
        private void LookForNewTransfers()
        {
            try
            {
                // Relies on UserType's order: below Pro2 nothing is fetched, and the last-fetch
                // time is not updated.
                if (string.IsNullOrEmpty(SynoVelConfig.LoginToken) || App.GetUserType() < UserType.Pro2) return;
                var autoDownload = SynoVelConfig.AutoDownloadEnabled && App.GetUserType() >= UserType.Business;
                // All users' transfers are fetched only when automatic download is on and the user
                // is a BusinessAdmin; otherwise only the user's own transfers are fetched.
                var forAllUsers = autoDownload && SynoVelConfig.AutoDownloadGetForAllUsers && App.GetUserType() == UserType.BusinessAdmin;
                var received = forAllUsers
                    ? ApiCompanyTransfersReceivedGet.Invoke(SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment()).transfers
                    : GetTransfersFromServer();
                // Reached only after a successful fetch; an exception skips the timestamp and the
                // save.
                SynoVelConfig.LastTimeApiTransferReceivedGet = DateTime.Now;
                SynoVelConfig.SaveSettingsThreadSafe();
                // Selected and the company fetched here, off the UI thread, because GetCompany may
                // call the server.
                var toDownload = autoDownload ? AutoDownloadRules.SelectTransfersToDownload(received, SynoVelConfig.AutoDownloadStartTime) : new List<Transfer>();
                var customFields = autoDownload ? App.GetCompany().customfields : null;
                SynoVelUtil.RunTaskInDispachThread(() =>
                {
                    AddItems(received);
                    // A transfer still downloading is selected again on every poll, since it is
                    // not yet recorded as downloaded; this filter keeps it from being started
                    // twice.
                    var newTransfers = toDownload.Where(t => !downloads.ContainsKey(t.id)).ToList();
                    foreach (var transfer in newTransfers)
                    {
                        // A download of the same server transfer already on the Transfers page,
                        // for example one the user started, is followed instead of duplicated.
                        var onTransfersPage = TransfersPage.GetInstance().transferHolder.Children.OfType<IncomingTransfer>().FirstOrDefault(d => d.serverTransferId == transfer.id);
                        if (onTransfersPage != null)
                        {
                            downloads[transfer.id] = onTransfersPage;
                            continue;
                        }
                        var folder = AutoDownloadRules.GetDownloadFolder(SynoVelConfig.AutoDownloadPath, SynoVelConfig.AutoDownloadFolderStructure, transfer, customFields);
                        log.Info("Downloading transfer " + transfer.id + " automatically to " + folder);
                        var download = new IncomingTransfer(transfer, null, null, folder, SentOrReceivedTransferEnum.Received);
                        downloads[transfer.id] = download;
                        TransfersPage.GetInstance().AddTransfer(download);
                    }
                    // Called at once so new items show their status without waiting for the next
                    // timer tick.
                    FollowDownloads();
                    // newTransfers also holds downloads taken over from the Transfers page, so the
                    // sound plays for them too, and it plays only when automatic download is on.
                    if (newTransfers.Any() && SynoVelConfig.PlaySoundWhenNewTransferInInbox)
                    {
                        System.Media.SystemSounds.Exclamation.Play();
                    }
                });
            }
            catch (Exception ex)
            {
                log.Warn("Unable to look for new transfers", ex);
                // An invalid token logs the user out, and polls after that return early until the
                // user logs in again.
                SynoVelUtil.HandleInvalidLoginTokenException(ex);
            }
        }

        /// <summary>
        /// Shows each automatic download's status on its item. A completed download is recorded
        /// as downloaded and a cancelled one as cancelled, so neither is downloaded again.
        /// </summary>
        private void FollowDownloads()
        {
            // Iterates a copy, so removing an entry inside the loop is allowed.
            foreach (var download in downloads.ToList())
            {
                var status = download.Value.TransferStatus;
                if (status == TransferStatusEnum.Complete || status == TransferStatusEnum.Cancelled)
                {
                    // Once recorded, SelectTransfersToDownload skips this transfer in later polls.
                    if (status == TransferStatusEnum.Complete) SynoVelConfig.AddToListOfDownloadedTransfers(download.Key);
                    else SynoVelConfig.AddToListOfCancelledTransfers(download.Key);
                    downloads.Remove(download.Key);
                }
                // The item is still updated in the pass that removes the entry, so its final
                // Complete or Cancelled status is shown before the download stops being followed.
                var item = Items.FirstOrDefault(i => i.transfer.id == download.Key);
                if (item == null) continue;
                if (status == TransferStatusEnum.Complete)
                {
                    item.TransferStatus = TransferMenuItem.ReceivedTransferStatus.Complete;
                }
                else if (status == TransferStatusEnum.Cancelled)
                {
                    item.TransferStatus = TransferMenuItem.ReceivedTransferStatus.Cancelled;
                }
                else if (status == TransferStatusEnum.Transferring || status == TransferStatusEnum.Paused)
                {
                    item.TransferStatus = TransferMenuItem.ReceivedTransferStatus.Downloading;
                }
                else
                {
                    item.TransferStatus = TransferMenuItem.ReceivedTransferStatus.WaitingToBeDownloaded;
                }
                if (item.TransferStatus == TransferMenuItem.ReceivedTransferStatus.Downloading)
                {
                    // The progress bar is updated only while the item's status is Downloading.
                    item.SetProgressBarProgress(download.Value.circleProgressControl.Progress * 100);
                }
            }
        }
    }
}
