/*
 * Shows a list of transfer controls and schedules them as a simple queue. The constructor stores
 * itself as the shared instance returned by GetInstance. It then starts a background loop that,
 * once per second on the UI dispatch thread, starts at most one idle transfer while fewer than the
 * configured maximum are transferring. The same loop shows the clear-all label only while some
 * completed transfer is visible. Other code adds and removes controls through AddTransfer and
 * RemoveTransfer.
 */
using SynoVel.Controls;
using SynoVel.Util;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System;
using SynoVel.Config;

namespace SynoVel.Pages
{
    public partial class TransfersPage : UserControl
    {
        /// <summary>
        /// Each new page overwrites this, so GetInstance returns the most recently created page, or
        /// null before one exists.
        /// </summary>
        private static TransfersPage _instance = null;

        public TransfersPage()
        {
            InitializeComponent();

            _instance = this;

            Task.Run(() =>
            {
                // The loop has no exit condition. Each tick starts at most one transfer, so with a
                // limit of 3 and 5 idle items, three transfers start over three seconds.
                while (true)
                {
                    SynoVelUtil.RunTaskInDispachThread(() =>
                        {
                            var numberOfIdleTransfers = GetUserControlsInStackPanel<TransferControl>().Count(c => c.TransferStatus == TransferStatusEnum.Idle);
                            var numberOfTransferringTransfers = GetUserControlsInStackPanel<TransferControl>()
                                .Count(c => c.TransferStatus == TransferStatusEnum.Transferring);

                            if (numberOfIdleTransfers > 0 && numberOfTransferringTransfers < SynoVelConfig.MaxNumberOfSimultaneousUploads)
                            {
                                // AddTransfer inserts at index 0, so the first idle control here
                                // is the most recently added one and idle transfers start newest
                                // first.
                                GetUserControlsInStackPanel<TransferControl>().First(t => t.TransferStatus == TransferStatusEnum.Idle).StartIdleTransfer();
                            }

                            // Hidden before the scan so the label disappears once no visible
                            // completed transfer remains.
                            this.lblClearAll.Visibility = Visibility.Collapsed;

                            foreach (TransferControl t in GetUserControlsInStackPanel<TransferControl>())
                            {
                                if (t.TransferStatus == TransferStatusEnum.Complete && t.Visibility == Visibility.Visible)
                                {
                                    this.lblClearAll.Visibility = Visibility.Visible;
                                }
                            }
                        });
                    Thread.Sleep(1000);
                }
            });
        }

        public static TransfersPage GetInstance()
        {
            return _instance;
        }

        private IEnumerable<T> GetUserControlsInStackPanel<T>()
        {
            List<T> returnValue = new List<T>();

            foreach (var child in transferHolder.Children)
            {
                if (child is T)
                {
                    returnValue.Add((T)child);
                }
            }

            return returnValue;
        }

        public void AddTransfer(UserControl uc)
        {
            this.transferHolder.Children.Insert(0, uc);
        }

        internal void RemoveTransfer(UserControl uc)
        {
            this.transferHolder.Children.Remove(uc);
        }

        public void ClearAll(object sender, MouseButtonEventArgs e)
        {
            var uploads = new List<TransferControl>();
            foreach (TransferControl t in GetUserControlsInStackPanel<TransferControl>())
            {
                // Completed controls are removed whether they are visible or not, while idle and
                // transferring ones stay.
                if (t.TransferStatus == TransferStatusEnum.Complete)
                {
                    uploads.Add(t);
                }
            }
            foreach (var t in uploads)
            {
                RemoveTransfer(t);
            }
        }

        internal int GetNumberOfUncompletedItemsInTransfersPage()
        {
            return GetUserControlsInStackPanel<TransferControl>().Count(t => t.TransferStatus != TransferStatusEnum.Complete);
        }

        internal int GetNumberOfItemsInOutbox()
        {
            return GetUserControlsInStackPanel<TransferControl>().Count();
        }

        public void InitializeUIAccordingToUser()
        {
            // Passing nulls works here because ClearAll never reads its sender or event arguments.
            ClearAll(null, null);
        }
    }
}
