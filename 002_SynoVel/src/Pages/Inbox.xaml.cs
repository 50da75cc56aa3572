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
    /// The transfers the user has received. With the automatic download on (Settings), new
    /// received transfers are downloaded on the Transfers page into the configured folder, and
    /// each item's status follows its download.
    /// </summary>
    public partial class Inbox : TransferListPage
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly TimeSpan LookInterval = TimeSpan.FromSeconds(30);
        private readonly Dictionary<string, IncomingTransfer> downloads = new Dictionary<string, IncomingTransfer>();

        public Inbox()
        {
            InitializeComponent();
            SynoVelUtil.RunTask(() =>
            {
                while (true)
                {
                    LookForNewTransfers();
                    Thread.Sleep(LookInterval);
                }
            });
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
        /// For a Business user or higher with the automatic download on: fetches the received
        /// transfers (the company's, for an admin who chose all users) and starts a download for
        /// each new one.
        /// </summary>
        private void LookForNewTransfers()
        {
            try
            {
                if (!SynoVelConfig.AutoDownloadEnabled || App.GetUserType() < UserType.Business) return;
                var forAllUsers = SynoVelConfig.AutoDownloadGetForAllUsers && App.GetUserType() == UserType.BusinessAdmin;
                var received = forAllUsers
                    ? ApiCompanyTransfersReceivedGet.Invoke(SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment()).transfers
                    : GetTransfersFromServer();
                SynoVelConfig.LastTimeApiTransferReceivedGet = DateTime.Now;
                SynoVelConfig.SaveSettingsThreadSafe();
                var toDownload = AutoDownloadRules.SelectTransfersToDownload(received, SynoVelConfig.AutoDownloadStartTime);
                var customFields = App.GetCompany().customfields;
                SynoVelUtil.RunTaskInDispachThread(() =>
                {
                    AddItems(received);
                    var newTransfers = toDownload.Where(t => !downloads.ContainsKey(t.id)).ToList();
                    foreach (var transfer in newTransfers)
                    {
                        var folder = AutoDownloadRules.GetDownloadFolder(SynoVelConfig.AutoDownloadPath, SynoVelConfig.AutoDownloadFolderStructure, transfer, customFields);
                        log.Info("Downloading transfer " + transfer.id + " automatically to " + folder);
                        var download = new IncomingTransfer(transfer, null, null, folder, SentOrReceivedTransferEnum.Received);
                        downloads[transfer.id] = download;
                        TransfersPage.GetInstance().AddTransfer(download);
                    }
                    FollowDownloads();
                    if (newTransfers.Any() && SynoVelConfig.PlaySoundWhenNewTransferInInbox)
                    {
                        System.Media.SystemSounds.Exclamation.Play();
                    }
                });
            }
            catch (Exception ex)
            {
                log.Warn("Unable to look for new transfers", ex);
                SynoVelUtil.HandleInvalidLoginTokenException(ex);
            }
        }

        /// <summary>
        /// Shows each automatic download's status on its item. A completed download is recorded
        /// as downloaded and a cancelled one as cancelled, so neither is downloaded again.
        /// </summary>
        private void FollowDownloads()
        {
            foreach (var download in downloads.ToList())
            {
                var status = download.Value.TransferStatus;
                if (status == TransferStatusEnum.Complete || status == TransferStatusEnum.Cancelled)
                {
                    if (status == TransferStatusEnum.Complete) SynoVelConfig.AddToListOfDownloadedTransfers(download.Key);
                    else SynoVelConfig.AddToListOfCancelledTransfers(download.Key);
                    downloads.Remove(download.Key);
                }
                var item = Items.FirstOrDefault(i => i.transfer.id == download.Key);
                if (item == null) continue;
                item.TransferStatus = status == TransferStatusEnum.Complete ? TransferMenuItem.ReceivedTransferStatus.Complete
                    : status == TransferStatusEnum.Cancelled ? TransferMenuItem.ReceivedTransferStatus.Cancelled
                    : status == TransferStatusEnum.Transferring || status == TransferStatusEnum.Paused ? TransferMenuItem.ReceivedTransferStatus.Downloading
                    : TransferMenuItem.ReceivedTransferStatus.WaitingToBeDownloaded;
                if (item.TransferStatus == TransferMenuItem.ReceivedTransferStatus.Downloading)
                {
                    item.SetProgressBarProgress(download.Value.circleProgressControl.Progress * 100);
                }
            }
        }
    }
}
