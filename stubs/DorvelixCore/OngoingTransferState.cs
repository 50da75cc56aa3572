// Stand-in for the native Dorvelix transfer core: an ongoing transfer as the core keeps it on disk,
// so that a later run finds it. SolnoTia reads the same JSON as Dorvelix.OngoingTransfer.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace dorvelix
{
    public class TransferFile
    {
        public string FileId { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public string DownloadUrl { get; set; }
    }

    public class OngoingTransferState
    {
        private static readonly object storeLock = new object();

        public static string StoreDirectory
        {
            get { return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Dorvelix", "OngoingTransfers"); }
        }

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

        public string Environment { get; set; }
        public string ServerTransferId { get; set; }
        public string TrackId { get; set; }
        public string Password { get; set; }
        public List<string> FileIds { get; set; }
        public List<TransferFile> TransferFiles { get; set; }

        private static string FileOf(string id)
        {
            return System.IO.Path.Combine(StoreDirectory, id + ".json");
        }

        public void Save()
        {
            lock (storeLock)
            {
                Directory.CreateDirectory(StoreDirectory);
                System.IO.File.WriteAllText(FileOf(DorvelixCoreTransferId), JsonConvert.SerializeObject(this));
            }
        }

        public static OngoingTransferState Load(string id)
        {
            lock (storeLock)
            {
                return id != null && System.IO.File.Exists(FileOf(id)) ? JsonConvert.DeserializeObject<OngoingTransferState>(System.IO.File.ReadAllText(FileOf(id))) : null;
            }
        }

        public static string[] LoadAll()
        {
            lock (storeLock)
            {
                return Directory.Exists(StoreDirectory) ? Directory.GetFiles(StoreDirectory, "*.json").Select(System.IO.File.ReadAllText).ToArray() : new string[0];
            }
        }

        public static void Remove(string id)
        {
            lock (storeLock)
            {
                if (id != null) System.IO.File.Delete(FileOf(id));
            }
        }
    }
}
