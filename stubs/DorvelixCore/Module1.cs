// Stand-in for the native Dorvelix transfer core behind SolnoTia: the functions SolnoTia calls.
// It uploads and downloads files over HTTP with the Dorvelix service (no UDP acceleration), keeps
// ongoing transfers on disk so that a later run finds them, holds to the set limits, and reports
// progress, completion, errors and global statistics through the callbacks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using dorvelix;
using DorvelixPublicCommon.Communication;
using Newtonsoft.Json.Linq;
using static DorvelixPublicCommon.PublicCommonConst;

public static unsafe class Module1
{
    private static readonly ConcurrentDictionary<long, ClientState> clients = new ConcurrentDictionary<long, ClientState>();
    private static long lastHandle;

    internal static readonly Limiter GlobalUploadLimiter = new Limiter();
    internal static readonly Limiter GlobalDownloadLimiter = new Limiter();
    internal static long TotalBytesUploaded;
    internal static long TotalBytesDownloaded;

    private static ClientState State(Client* client)
    {
        return clients[client->Handle];
    }

    public static Client* CreateClient(string version)
    {
        var client = (Client*)Marshal.AllocHGlobal(sizeof(Client));
        client->Handle = Interlocked.Increment(ref lastHandle);
        client->Reserved = 0;
        clients[client->Handle] = new ClientState(version);
        return client;
    }

    /// <summary>Destroys the client: stops its statistics and lets a running transfer end.</summary>
    public static void DestroyClient(Client* client)
    {
        ClientState state;
        if (clients.TryRemove(client->Handle, out state)) state.Destroy();
    }

    public static void delete(void* memory, uint size)
    {
        Marshal.FreeHGlobal((IntPtr)memory);
    }

    public static int GetPacketSize(Client* client) { return State(client).PacketSize; }
    public static double GetThrottlingAggressiveness(Client* client) { return State(client).ThrottlingAggressiveness; }
    public static long GetThrottlingInterval(Client* client) { return State(client).ThrottlingIntervalMilliseconds; }
    public static double GetThrottlingSmoothingFactor(Client* client) { return State(client).ThrottlingSmoothingFactor; }

    public static void SetThrottlingAggressiveness(Client* client, double value) { State(client).ThrottlingAggressiveness = value; }
    public static void SetThrottlingSmoothingFactor(Client* client, double value) { State(client).ThrottlingSmoothingFactor = value; }
    public static void SetThrottlingInterval(Client* client, int milliseconds) { State(client).ThrottlingIntervalMilliseconds = milliseconds; }
    public static void SetUploadLimit(Client* client, long bytesPerSecond) { State(client).UploadLimiter.Limit = bytesPerSecond; }
    public static void SetDownloadLimit(Client* client, long bytesPerSecond) { State(client).DownloadLimiter.Limit = bytesPerSecond; }
    public static void SetGlobalUploadLimit(long bytesPerSecond) { GlobalUploadLimiter.Limit = bytesPerSecond; }
    public static void SetGlobalDownloadLimit(long bytesPerSecond) { GlobalDownloadLimiter.Limit = bytesPerSecond; }

    public static void PauseTransfer(Client* client) { State(client).Pause(); }
    public static void ResumeTransfer(Client* client) { State(client).Resume(); }
    public static void CancelTransfer(Client* client) { State(client).Cancel(); }

    /// <summary>Reports the global rates (bytes per second) and totals every second.</summary>
    public static void RegisterTransferStatsCallback(Client* client, Action<long, long, long, long> callback)
    {
        State(client).StartStatistics(callback);
    }

    public static string InitializeUpload(string loginToken, Dictionary<string, string> files, string to, string from, string subject, string message, bool notify, bool confirmation, int days, string password, string environment)
    {
        var transferFiles = files.Select(f => new TransferFile { Path = f.Key, Name = f.Value, Size = new FileInfo(f.Key).Length }).ToList();
        var answer = Http.Call(ToEnvironment(environment), "transfer/initialize", new
        {
            logintoken = loginToken, to, from, subject, message, notify, confirmation, days, password,
            files = transferFiles.Select(f => new { filename = f.Name, filesize = f.Size })
        });
        var serverFiles = answer["files"].ToList();
        for (int i = 0; i < transferFiles.Count; i++) transferFiles[i].FileId = (string)serverFiles[i]["fileid"];
        var state = new OngoingTransferState
        {
            DorvelixCoreTransferId = Guid.NewGuid().ToString("N"),
            TransferType = "UPLOAD",
            TotalTransferSize = transferFiles.Sum(f => f.Size),
            To = to, From = from, Subject = subject, Message = message,
            Files = new Dictionary<string, string>(files),
            DownloadUrl = (string)answer["url"],
            Environment = environment,
            ServerTransferId = (string)answer["transferid"],
            TransferFiles = transferFiles
        };
        state.Save();
        return state.DorvelixCoreTransferId;
    }

    public static string InitializeDownload(string loginToken, string transferId, List<string> fileIds, string savePathOnDisk, string trackId, string password, string environment)
    {
        var state = new OngoingTransferState
        {
            DorvelixCoreTransferId = Guid.NewGuid().ToString("N"),
            TransferType = "DOWNLOAD",
            Files = new Dictionary<string, string>(),
            DownloadPathOnDisk = savePathOnDisk,
            Environment = environment,
            ServerTransferId = transferId,
            TrackId = trackId,
            Password = password,
            FileIds = fileIds
        };
        state.Save();
        return state.DorvelixCoreTransferId;
    }

    public static string[] GetOngoingTransfers()
    {
        return OngoingTransferState.LoadAll();
    }

    public static void RemoveOngoingTransfer(string transferId)
    {
        OngoingTransferState.Remove(transferId);
    }

    public static void UploadTransferAsync(Client* client, string loginToken, string transferId, Action<long, long, double, double, double, int, long, bool, string> progress, Action<string, string> complete, Action<Exception> error)
    {
        State(client).Start(transferId, error, (state, transfer) =>
        {
            var environment = ToEnvironment(transfer.Environment);
            long done = 0;
            foreach (var file in transfer.TransferFiles)
            {
                using (var stream = System.IO.File.OpenRead(file.Path))
                {
                    var buffer = new byte[state.ChunkSize()];
                    int read;
                    long offset = 0;
                    while ((read = stream.Read(buffer, 0, Math.Min(buffer.Length, state.ChunkSize()))) > 0)
                    {
                        var chunk = new byte[read];
                        Array.Copy(buffer, chunk, read);
                        var watch = Stopwatch.StartNew();
                        Http.Send(EnvToHost(environment) + "/api/transfer/upload?transferid=" + transfer.ServerTransferId + "&fileid=" + file.FileId + "&offset=" + offset + "&logintoken=" + Uri.EscapeDataString(loginToken ?? ""), "application/octet-stream", chunk);
                        offset += read;
                        done += read;
                        Interlocked.Add(ref TotalBytesUploaded, read);
                        if (!state.Transferred(transfer, done, read, watch, state.UploadLimiter, GlobalUploadLimiter)) return;
                        progress(done, transfer.TotalTransferSize, watch.Elapsed.TotalMilliseconds * 1000, 1, 1, read, state.BytesPerSecond, false, "Uploading");
                    }
                }
            }
            var answer = Http.Call(environment, "transfer/complete", new { logintoken = loginToken, transferid = transfer.ServerTransferId });
            OngoingTransferState.Remove(transfer.DorvelixCoreTransferId);
            complete(transfer.ServerTransferId, (string)answer["url"]);
        });
    }

    public static void DownloadTransferAsync(Client* client, string loginToken, string transferId, Action<long, long, double, double, double, int, long, bool, string> progress, Action complete, Action<Exception> error)
    {
        State(client).Start(transferId, error, (state, transfer) =>
        {
            var found = Http.Call(ToEnvironment(transfer.Environment), "transfer/get", new { transferid = transfer.ServerTransferId, transferkey = transfer.TrackId, password = transfer.Password, logintoken = loginToken })["transfer"];
            var files = found["files"].Where(f => transfer.FileIds == null || transfer.FileIds.Count == 0 || transfer.FileIds.Contains((string)f["fileid"]))
                .Select(f => new TransferFile { FileId = (string)f["fileid"], Name = (string)f["filename"], Size = (long)f["filesize"], DownloadUrl = (string)f["downloadurl"], Path = Path.Combine(transfer.DownloadPathOnDisk, (string)f["filename"]) }).ToList();
            transfer.To = string.Join(", ", found["to"].Values<string>());
            transfer.From = (string)found["from"];
            transfer.Subject = (string)found["subject"];
            transfer.Message = (string)found["message"];
            transfer.DownloadUrl = (string)found["url"];
            transfer.Files = files.ToDictionary(f => f.FileId, f => f.Name);
            transfer.TransferFiles = files;
            transfer.TotalTransferSize = files.Sum(f => f.Size);
            transfer.Save();

            var root = Path.GetPathRoot(Path.GetFullPath(transfer.DownloadPathOnDisk));
            if (new DriveInfo(root).AvailableFreeSpace < transfer.TotalTransferSize)
            {
                throw new IOException("Not enough free space on " + root + " to save " + transfer.TotalTransferSize + " bytes");
            }

            long done = 0;
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.Path));
                var response = WebRequest.Create(file.DownloadUrl).GetResponse();
                using (var input = response.GetResponseStream())
                {
                    if (response.ContentType.StartsWith("application/json"))
                    {
                        Http.CheckAnswer(JObject.Parse(new StreamReader(input).ReadToEnd()));
                    }
                    using (var output = System.IO.File.Create(file.Path))
                    {
                        var buffer = new byte[state.ChunkSize()];
                        int read;
                        var watch = Stopwatch.StartNew();
                        while ((read = input.Read(buffer, 0, Math.Min(buffer.Length, state.ChunkSize()))) > 0)
                        {
                            output.Write(buffer, 0, read);
                            done += read;
                            Interlocked.Add(ref TotalBytesDownloaded, read);
                            if (!state.Transferred(transfer, done, read, watch, state.DownloadLimiter, GlobalDownloadLimiter)) return;
                            progress(done, transfer.TotalTransferSize, watch.Elapsed.TotalMilliseconds * 1000, 1, 1, read, state.BytesPerSecond, false, "Downloading");
                            watch.Restart();
                        }
                    }
                }
            }
            OngoingTransferState.Remove(transfer.DorvelixCoreTransferId);
            complete();
        });
    }

    private static DorvelixEnvironment ToEnvironment(string environment)
    {
        return (DorvelixEnvironment)Enum.Parse(typeof(DorvelixEnvironment), environment, true);
    }
}
