using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Connector;
using SynoVel.Config;
using SynoVel.Controls;
using SynoVel.Util;

namespace SynoVel.Pages
{
    /// <summary>
    /// The transfers the user has sent. pendingChanges is set when a new transfer was sent, and
    /// the list is loaded again the next time the page is shown.
    /// </summary>
    public partial class Sent : TransferListPage
    {
        public bool pendingChanges;

        public Sent()
        {
            InitializeComponent();
            IsVisibleChanged += (sender, e) =>
            {
                if (IsVisible && pendingChanges)
                {
                    pendingChanges = false;
                    ReloadTransfers();
                }
            };
        }

        protected override StackPanel ItemHolder { get { return spTransfers; } }

        protected override StackPanel DetailsHolder { get { return spDetails; } }

        protected override TransferType ItemType { get { return TransferType.Outgoing; } }

        protected override List<Transfer> GetTransfersFromServer()
        {
            return ApiTransferSentGet.Invoke(SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment()).transfers;
        }
    }
}
