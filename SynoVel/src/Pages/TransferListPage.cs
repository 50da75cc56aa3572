/*
 * A base page whose subclasses supply the two panels, the transfer direction and the server fetch
 * by overriding the virtual members. ReloadTransfers clears both panels, fetches on a background
 * task and fills the item panel back on the dispatcher thread through AddItems. Clicking an item
 * marks it alone as selected and fetches its full transfer, again off the UI thread, before the
 * second ShowDetails overload builds the detail rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Api.Dto.Entities;
using log4net;
using SynoVel.Config;
using SynoVel.Controls;
using SynoVel.Util;

namespace SynoVel.Pages
{
    /// <summary>
    /// A page that lists the user's transfers from the server as TransferMenuItems, the received
    /// ones in Inbox and the sent ones in Sent, and shows the details of the selected one.
    /// </summary>
    public class TransferListPage : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Both holders must be overridden: the base values are null, and every method here that
        /// touches a panel would throw a NullReferenceException.
        /// </summary>
        protected virtual StackPanel ItemHolder { get { return null; } }
        protected virtual StackPanel DetailsHolder { get { return null; } }
        protected virtual TransferType ItemType { get { return TransferType.Incoming; } }

        /// <summary>
        /// Called only inside the task that ReloadTransfers starts through SynoVelUtil.RunTask, so
        /// an override should not touch UI elements directly.
        /// </summary>
        protected virtual List<Transfer> GetTransfersFromServer()
        {
            return new List<Transfer>();
        }

        public int GetNumberOfItems()
        {
            // Counts every child of the item panel, not only TransferMenuItems.
            return ItemHolder.Children.Count;
        }

        public void InitializeUIAccordingToUser()
        {
            ReloadTransfers();
        }

        protected IEnumerable<TransferMenuItem> Items
        {
            get { return ItemHolder.Children.OfType<TransferMenuItem>(); }
        }

        /// <summary>
        /// Empties the list and fills it again from the server; a free user has no transfers here.
        /// </summary>
        protected void ReloadTransfers()
        {
            // Both panels are emptied before the login check, so without a token the page shows
            // nothing.
            ItemHolder.Children.Clear();
            DetailsHolder.Children.Clear();
            if (string.IsNullOrEmpty(SynoVelConfig.LoginToken)) return;
            SynoVelUtil.RunTask(() =>
            {
                try
                {
                    var transfers = GetTransfersFromServer();
                    SynoVelUtil.RunTaskInDispachThread(() =>
                    {
                        // Cleared again right before adding, so items added between the first
                        // clear and the answer are replaced by the server's list.
                        ItemHolder.Children.Clear();
                        AddItems(transfers);
                    });
                }
                catch (Exception ex)
                {
                    // On failure the exception is only logged and handed on, and the panels stay
                    // as the first clear left them.
                    log.Warn("Unable to get the transfers", ex);
                    SynoVelUtil.HandleInvalidLoginTokenException(ex);
                }
            });
        }

        /// <summary>
        /// Adds the transfers that the list doesn't hold yet, the newest at the top.
        /// </summary>
        protected void AddItems(IEnumerable<Transfer> transfers)
        {
            // OrderBy buffers the whole filtered list before the loop inserts anything, so the id
            // check sees only items already shown and duplicate ids within one batch are both
            // added. Sorting oldest first and inserting at index 0 puts the newest on top: dates
            // 1, 3, 2 are added as 1, 2, 3 and end up 3, 2, 1. New items always go above those
            // already listed, whatever their dates.
            foreach (var transfer in transfers.Where(t => Items.All(i => i.transfer.id != t.id)).OrderBy(t => t.sentdate))
            {
                var item = new TransferMenuItem(transfer, ItemType);
                item.MouseUp += (sender, e) => Select(item);
                // Only incoming transfers get a stored status, and downloaded takes precedence
                // over cancelled.
                if (ItemType == TransferType.Incoming && SynoVelConfig.IsTransferAlreadyDownloaded(transfer.id))
                {
                    item.TransferStatus = TransferMenuItem.ReceivedTransferStatus.Complete;
                }
                else if (ItemType == TransferType.Incoming && SynoVelConfig.IsTransferAlreadyCancelled(transfer.id))
                {
                    item.TransferStatus = TransferMenuItem.ReceivedTransferStatus.Cancelled;
                }
                ItemHolder.Children.Insert(0, item);
            }
        }

        private void Select(TransferMenuItem item)
        {
            foreach (var other in Items) other.SetSelected(false);
            item.SetSelected(true);
            // Passes refresh false; only a file rename asks for true.
            ShowDetails(item, false);
        }

        /// <summary>
        /// Shows the transfer as the server has it, with its files; after a file is renamed the
        /// transfer is fetched again.
        /// </summary>
        private void ShowDetails(TransferMenuItem item, bool refresh)
        {
            SynoVelUtil.RunTask(() =>
            {
                try
                {
                    // Fetched off the dispatcher thread; the rows are then built back on it.
                    var transfer = item.GetTransfer(true, refresh);
                    SynoVelUtil.RunTaskInDispachThread(() => ShowDetails(item, transfer));
                }
                catch (Exception ex)
                {
                    log.Warn("Unable to get the transfer " + item.transfer.id, ex);
                    SynoVelUtil.HandleInvalidLoginTokenException(ex);
                    MessageBoxExtended.Show(ex.Message);
                }
            });
        }

        private void ShowDetails(TransferMenuItem item, Transfer transfer)
        {
            DetailsHolder.Children.Clear();
            // Outgoing transfers list their recipients, or the transfer's url when there are none;
            // all others show the sender.
            if (ItemType != TransferType.Outgoing)
            {
                AddDetail("From: " + transfer.from);
            }
            else if (transfer.to.Any())
            {
                AddDetail("To: " + string.Join(", ", transfer.to));
            }
            else
            {
                AddDetail("To: " + transfer.url);
            }
            AddDetail("Subject: " + transfer.subject);
            AddDetail("Sent: " + SynoVelUtil.ToDateTime(transfer.sentdate));
            // A size missing from the server shows as 0 bytes.
            AddDetail("Size: " + PublicCommonUtil.BytesToString(transfer.size.GetValueOrDefault()));
            AddDetail(transfer.message);
            foreach (var file in transfer.files)
            {
                var row = new FileviewRow(file, ItemType == TransferType.Outgoing);
                // A rename refetches the transfer and rebuilds every row, not just the renamed
                // one.
                row.FileRenamed += (sender, e) => ShowDetails(item, true);
                // FileDeleted is raised before the server has deleted the file, so the row just
                // leaves the view.
                row.FileDeleted += (sender, e) => DetailsHolder.Children.Remove(row);
                DetailsHolder.Children.Add(row);
            }
            if (ItemType == TransferType.Incoming)
            {
                var download = new DorvelixButton { Text = "Download", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 10, 0, 0) };
                // The handler captures this transfer's id and password, so each click starts a
                // download of the transfer as it was shown.
                download.Click += (sender, e) => Main.GetInstance().DownloadTransfer(transfer.id, null, transfer.password, false);
                DetailsHolder.Children.Add(download);
            }
        }

        private void AddDetail(string text)
        {
            DetailsHolder.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
        }
    }
}
