using System.Collections.Generic;

namespace Dorvelix
{
    /// <summary>
    /// A transfer that the core keeps on disk until it completes, as GetOngoingTransfers returns it.
    /// TransferType is "UPLOAD" for uploads and "DOWNLOAD" for downloads.
    /// </summary>
    public class OngoingTransfer
    {
        public string DorvelixCoreTransferId { get; set; }
        public string TransferType { get; set; }
        public long BytesTransferred { get; set; }
        public long TotalTransferSize { get; set; }
        public bool Paused { get; set; }
        public string To { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public Dictionary<string, string> Files { get; set; }
        public string DownloadPathOnDisk { get; set; }
        public string DownloadUrl { get; set; }
        public string ServerTransferId { get; set; }
    }
}
