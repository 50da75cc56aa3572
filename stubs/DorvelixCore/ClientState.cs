// Stand-in for the native Dorvelix transfer core: the state of one native client, and the limiter
// that holds a transfer to a number of bytes per second.
using System;
using System.Diagnostics;
using System.Threading;
using dorvelix;

internal class Limiter
{
    private readonly object limiterLock = new object();
    private DateTime nextFree = DateTime.MinValue;

    /// <summary>Bytes per second; 0 means unlimited.</summary>
    public long Limit;

    /// <summary>Waits until the bytes just moved fit into the limit.</summary>
    public void Take(long bytes)
    {
        TimeSpan wait;
        lock (limiterLock)
        {
            var limit = Limit;
            if (limit <= 0) return;
            var now = DateTime.UtcNow;
            if (nextFree < now) nextFree = now;
            nextFree = nextFree.AddTicks(bytes * TimeSpan.TicksPerSecond / limit);
            wait = nextFree - now;
        }
        if (wait > TimeSpan.Zero) Thread.Sleep(wait);
    }
}

internal class ClientState
{
    private readonly ManualResetEventSlim running = new ManualResetEventSlim(true);
    private volatile bool cancelled;
    private OngoingTransferState current;
    private Timer statistics;

    public readonly string Version;
    public readonly Limiter UploadLimiter = new Limiter();
    public readonly Limiter DownloadLimiter = new Limiter();
    public int PacketSize = 63 * 1024;
    public double ThrottlingAggressiveness = 1.0;
    public double ThrottlingSmoothingFactor = 0.4;
    public long ThrottlingIntervalMilliseconds = 5000;
    public long BytesPerSecond;

    public ClientState(string version)
    {
        Version = version;
    }

    /// <summary>The bytes moved in one request: small enough for the limits to be held smoothly.</summary>
    public int ChunkSize()
    {
        long limit = Math.Min(UploadLimiter.Limit > 0 ? UploadLimiter.Limit : long.MaxValue, DownloadLimiter.Limit > 0 ? DownloadLimiter.Limit : long.MaxValue);
        return (int)Math.Max(4096, Math.Min(256 * 1024, limit / 4));
    }

    /// <summary>
    /// Runs a transfer on its own thread. A new start runs even when the client was paused before.
    /// Every failure reaches the error callback.
    /// </summary>
    public void Start(string transferId, Action<Exception> error, Action<ClientState, OngoingTransferState> work)
    {
        cancelled = false;
        running.Set();
        BytesPerSecond = 0;
        new Thread(() =>
        {
            try
            {
                current = OngoingTransferState.Load(transferId);
                if (current == null) throw new InvalidOperationException("The transfer " + transferId + " is not known to the core.");
                current.Paused = false;
                work(this, current);
            }
            catch (Exception e)
            {
                if (!cancelled) error(e);
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Called after each chunk: holds the limits, updates the rate and the entry on disk, and waits
    /// while paused. Returns false when the transfer was cancelled.
    /// </summary>
    public bool Transferred(OngoingTransferState transfer, long done, int bytes, Stopwatch watch, Limiter limiter, Limiter globalLimiter)
    {
        limiter.Take(bytes);
        globalLimiter.Take(bytes);
        var seconds = Math.Max(watch.Elapsed.TotalSeconds, 0.001);
        BytesPerSecond = (long)(BytesPerSecond == 0 ? bytes / seconds : ThrottlingSmoothingFactor * BytesPerSecond + (1 - ThrottlingSmoothingFactor) * bytes / seconds);
        transfer.BytesTransferred = done;
        running.Wait();
        if (cancelled)
        {
            OngoingTransferState.Remove(transfer.DorvelixCoreTransferId);
            return false;
        }
        transfer.Save();
        return true;
    }

    public void Pause()
    {
        running.Reset();
        SavePaused(true);
    }

    public void Resume()
    {
        SavePaused(false);
        running.Set();
    }

    private void SavePaused(bool paused)
    {
        var transfer = current;
        if (transfer == null) return;
        transfer.Paused = paused;
        transfer.Save();
    }

    /// <summary>Stops the transfer at its next chunk and removes its entry at once.</summary>
    public void Cancel()
    {
        cancelled = true;
        running.Set();
        var transfer = current;
        if (transfer != null) OngoingTransferState.Remove(transfer.DorvelixCoreTransferId);
    }

    public void StartStatistics(Action<long, long, long, long> callback)
    {
        long lastUploaded = Module1.TotalBytesUploaded, lastDownloaded = Module1.TotalBytesDownloaded;
        statistics = new Timer(_ =>
        {
            long uploaded = Interlocked.Read(ref Module1.TotalBytesUploaded), downloaded = Interlocked.Read(ref Module1.TotalBytesDownloaded);
            callback(uploaded - lastUploaded, uploaded, downloaded - lastDownloaded, downloaded);
            lastUploaded = uploaded;
            lastDownloaded = downloaded;
        }, null, 1000, 1000);
    }

    public void Destroy()
    {
        Cancel();
        if (statistics != null) statistics.Dispose();
    }
}
