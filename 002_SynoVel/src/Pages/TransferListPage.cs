using System.Collections.Generic;
using System.Windows.Controls;
using DorvelixPublicCommon.Api.Dto.Entities;
using log4net;
using SynoVel.Config;
using SynoVel.Controls;
using SynoVel.Util;

namespace SynoVel.Pages
{
    /// <summary>
    /// A page that lists the user's transfers from the server as TransferMenuItems: the received
    /// ones in Inbox, the sent ones in Sent.
    /// </summary>
    public class TransferListPage : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected virtual StackPanel ItemHolder { get { return null; } }
        protected virtual TransferType ItemType { get { return TransferType.Incoming; } }

        protected virtual List<Transfer> GetTransfersFromServer()
        {
            return new List<Transfer>();
        }

        public int GetNumberOfItems()
        {
            return ItemHolder.Children.Count;
        }

        public void InitializeUIAccordingToUser()
        {
            ReloadTransfers();
        }

        /// <summary>
        /// Empties the list and fills it again from the server; a free user has no transfers here.
        /// </summary>
        protected void ReloadTransfers()
        {
            ItemHolder.Children.Clear();
            if (string.IsNullOrEmpty(SynoVelConfig.LoginToken)) return;
            SynoVelUtil.RunTask(() =>
            {
                try
                {
                    var transfers = GetTransfersFromServer();
                    SynoVelUtil.RunTaskInDispachThread(() =>
                    {
                        ItemHolder.Children.Clear();
                        foreach (var transfer in transfers)
                        {
                            ItemHolder.Children.Insert(0, new TransferMenuItem(transfer, ItemType));
                        }
                    });
                }
                catch (System.Exception ex)
                {
                    log.Warn("Unable to get the transfers", ex);
                    SynoVelUtil.HandleInvalidLoginTokenException(ex);
                }
            });
        }
    }
}
