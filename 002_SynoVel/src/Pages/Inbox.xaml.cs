using System.Collections.Generic;
using System.Windows.Controls;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Connector;
using SynoVel.Config;
using SynoVel.Controls;
using SynoVel.Util;

namespace SynoVel.Pages
{
    /// <summary>
    /// The transfers the user has received.
    /// </summary>
    public partial class Inbox : TransferListPage
    {
        public Inbox()
        {
            InitializeComponent();
        }

        protected override StackPanel ItemHolder { get { return spTransfers; } }

        protected override TransferType ItemType { get { return TransferType.Incoming; } }

        protected override List<Transfer> GetTransfersFromServer()
        {
            return ApiTransferReceivedGet.Invoke(SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment()).transfers;
        }
    }
}
