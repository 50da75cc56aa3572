/*
 * Drives the SolnoTia transfer core end to end against the server. The tests upload random files,
 * download them back by the id taken from the returned link, and compare bytes. They also cover
 * password checks, pausing, resuming and cancelling, per-core and global upload limits,
 * statistics, the ongoing-transfer records kept on disk, and the throttling settings. The helpers
 * turn the core's callback-style async calls into Tasks so a test can wait on them with a timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvelix;
using DorvelixPublicCommon.Api;
using SynoVel.Util;
using Xunit;

namespace SynoVel.Tests
{
    [Collection("server")]
    public class SolnoTiaTests
    {
        /// <summary>
        /// Task.Wait with this timeout returns false instead of throwing, so a stalled transfer
        /// fails its Assert.True after 30 seconds.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Each call gives a new folder named by a GUID under the temp path, so tests never share
        /// files. Folders are not deleted here.
        /// </summary>
        internal static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "synovel-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string WriteFile(string folder, string name, int size)
        {
            var path = Path.Combine(folder, name);
            var bytes = new byte[size];
            // The generator is seeded with the size, so files of the same size always get the same
            // bytes.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static string InitializeUpload(string password, params string[] paths)
        {
            return InitializeUpload("", "", password, paths);
        }

        private static string InitializeUpload(string loginToken, string to, string password, params string[] paths)
        {
            // Each path maps to its bare file name, which is why the download checks find files
            // directly under the target folder.
            return SolnoTia.InitializeUpload(loginToken, paths.ToDictionary(p => p, Path.GetFileName), to, "", "Test files", "", false, false, 7, password, "localhost");
        }

        /// <summary>Starts an upload; the task ends with the link, or with the error the core reported.</summary>
        private static Task<string> Upload(SolnoTia core, string id, ManualResetEventSlim progressed = null, string loginToken = "")
        {
            // Progress only signals the optional event. The link completes the task and an error
            // faults it; TrySet ignores any later callback.
            var result = new TaskCompletionSource<string>();
            core.UploadTransferAsync(loginToken, id, (done, total, micro, eff, cur, packet, rate, udp, op) => { if (progressed != null) progressed.Set(); },
                (transferId, url) => result.TrySetResult(url), ex => result.TrySetException(ex));
            return result.Task;
        }

        private static Task<bool> Download(string id, SolnoTia core = null, string loginToken = "")
        {
            var result = new TaskCompletionSource<bool>();
            (core ?? new SolnoTia("test")).DownloadTransferAsync(loginToken, id, (done, total, micro, eff, cur, packet, rate, udp, op) => { },
                () => result.TrySetResult(true), ex => result.TrySetException(ex));
            return result.Task;
        }

        private static string IdOf(string url)
        {
            // Takes the text after the first "d=" in the link as the transfer id for
            // InitializeDownload.
            return url.Substring(url.IndexOf("d=") + "d=".Length);
        }

        [Fact]
        public void UploadedTransferDownloadsWithTheSameBytes()
        {
            var source = NewFolder();
            var paths = new[] { WriteFile(source, "a.bin", 300000), WriteFile(source, "b.txt", 1000) };
            var uploadId = InitializeUpload("", paths);
            var url = Upload(new SolnoTia("test"), uploadId).Result;
            Assert.Contains("d=", url);

            var target = NewFolder();
            var downloadId = SolnoTia.InitializeDownload("", IdOf(url), new List<string>(), target, null, null, "localhost");
            Assert.True(Download(downloadId).Wait(Timeout));
            foreach (var path in paths)
            {
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(target, Path.GetFileName(path))));
            }
            // Neither the finished upload's entry nor the finished download's entry is left among
            // the ongoing transfers.
            Assert.DoesNotContain(SolnoTia.GetOngoingTransfers(), t => t.DorvelixCoreTransferId == uploadId || t.DorvelixCoreTransferId == downloadId);
        }

        [Fact]
        public void DownloadWithoutThePasswordReportsStatus4002AndCancelRemovesItsEntry()
        {
            var url = Upload(new SolnoTia("test"), InitializeUpload("secret", WriteFile(NewFolder(), "c.bin", 100))).Result;
            var downloadId = SolnoTia.InitializeDownload("", IdOf(url), new List<string>(), NewFolder(), null, null, "localhost");
            var core = new SolnoTia("test");
            // Wait wraps the exception from the error callback in an AggregateException. Its inner
            // exception is cast to DorvelixApiException to read Status.
            var error = Assert.Throws<AggregateException>(() => Download(downloadId, core).Wait(Timeout)).InnerException;
            Assert.Equal(4002, (int)((DorvelixApiException)error).Status);
            // Cancelling the core that ran the failed download is what removes its ongoing entry.
            core.CancelTransfer();
            Assert.DoesNotContain(SolnoTia.GetOngoingTransfers(), t => t.DorvelixCoreTransferId == downloadId);
        }

        [Fact]
        public void RecipientDownloadsAPasswordTransferWithoutThePassword()
        {
            var sender = new Authenticator().Login("pro@example.com", "pro-password").logintoken;
            var recipient = new Authenticator().Login("business@example.com", "business-password").logintoken;
            var path = WriteFile(NewFolder(), "h.bin", 500);
            // The sender uploads to the recipient's address with a password. The download passes
            // the recipient's token and no password, so the token alone must grant access.
            var url = Upload(new SolnoTia("test"), InitializeUpload(sender, "business@example.com", "secret", path), null, sender).Result;
            var target = NewFolder();
            var downloadId = SolnoTia.InitializeDownload(recipient, IdOf(url), new List<string>(), target, null, null, "localhost");
            Assert.True(Download(downloadId, null, recipient).Wait(Timeout));
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(target, "h.bin")));
        }

        [Fact]
        public void LimitRemovedDuringAFileLetsTheUploadComplete()
        {
            var progressed = new ManualResetEventSlim();
            var core = new SolnoTia("test");
            core.SetUploadLimit(20000);
            // The first progress report shows the file is under way while the limit applies.
            // Setting the limit to 0 then must let the same file finish within the timeout.
            var upload = Upload(core, InitializeUpload("", WriteFile(NewFolder(), "i.bin", 100000)), progressed);
            Assert.True(progressed.Wait(Timeout));
            core.SetUploadLimit(0);
            Assert.True(upload.Wait(Timeout));
        }

        [Fact]
        public void PausedUploadWaitsUntilResumedAndCancelledUploadNeverCompletes()
        {
            var progressed = new ManualResetEventSlim();
            var core = new SolnoTia("test");
            core.SetUploadLimit(100000);
            var upload = Upload(core, InitializeUpload("", WriteFile(NewFolder(), "d.bin", 200000)), progressed);
            Assert.True(progressed.Wait(Timeout));
            core.PauseTransfer();
            // The first sleep lets reports already in flight arrive before the reset. After that,
            // 1.5 seconds with no progress and no completion shows the pause holds.
            Thread.Sleep(500);
            progressed.Reset();
            Thread.Sleep(1500);
            Assert.False(progressed.IsSet);
            Assert.False(upload.IsCompleted);
            core.ResumeTransfer();
            Assert.True(upload.Wait(Timeout));

            progressed.Reset();
            // The cancelled upload runs on its own core. After cancelling and waiting 3 seconds,
            // its task has neither finished nor faulted, and its entry is gone.
            var cancelled = new SolnoTia("test");
            cancelled.SetUploadLimit(100000);
            var id = InitializeUpload("", WriteFile(NewFolder(), "e.bin", 200000));
            var cancelledUpload = Upload(cancelled, id, progressed);
            Assert.True(progressed.Wait(Timeout));
            cancelled.CancelTransfer();
            Thread.Sleep(3000);
            Assert.False(cancelledUpload.IsCompleted);
            Assert.DoesNotContain(SolnoTia.GetOngoingTransfers(), t => t.DorvelixCoreTransferId == id);
        }

        [Fact]
        public void GlobalUploadLimitHoldsTheRateAndStatisticsCountTheBytes()
        {
            long uploadedTotal = 0;
            var statistics = new SolnoTia("test");
            // The callback keeps the latest upload total, using Interlocked because it may run on
            // another thread.
            statistics.RegisterTransferStatsCallback((upRate, upTotal, downRate, downTotal) => Interlocked.Exchange(ref uploadedTotal, upTotal));
            // The global limit is static, so the finally block sets it back to 0 to keep it from
            // slowing other tests. Under a limit of 100000, the 200000-byte file is expected to
            // take at least 1.5 seconds.
            SolnoTia.SetGlobalUploadLimit(100000);
            try
            {
                var watch = Stopwatch.StartNew();
                Assert.True(Upload(new SolnoTia("test"), InitializeUpload("", WriteFile(NewFolder(), "f.bin", 200000))).Wait(Timeout));
                Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1.5));
            }
            finally
            {
                SolnoTia.SetGlobalUploadLimit(0);
            }
            // The sleep lets a later statistics report arrive. The total must then count at least
            // the file's 200000 bytes.
            Thread.Sleep(1500);
            Assert.True(Interlocked.Read(ref uploadedTotal) >= 200000);
        }

        [Fact]
        public void InitializedTransferIsKeptOnDiskUntilRemoved()
        {
            // InitializeUpload alone writes the ongoing record, before any upload starts. The
            // record carries its type, the 1234-byte size and the file name until
            // RemoveOngoingTransfer deletes it.
            var id = InitializeUpload("", WriteFile(NewFolder(), "g.bin", 1234));
            var ongoing = SolnoTia.GetOngoingTransfers().Single(t => t.DorvelixCoreTransferId == id);
            Assert.Equal("UPLOAD", ongoing.TransferType);
            Assert.Equal(1234, ongoing.TotalTransferSize);
            Assert.Equal("g.bin", ongoing.Files.Values.Single());
            SolnoTia.RemoveOngoingTransfer(id);
            Assert.DoesNotContain(SolnoTia.GetOngoingTransfers(), t => t.DorvelixCoreTransferId == id);
        }

        [Fact]
        public void ThrottlingValuesSetComeBack()
        {
            var core = new SolnoTia("test");
            core.SetThrottlingAggressiveness(0.7);
            core.SetThrottlingSmoothingFactor(0.25);
            core.SetThrottlingInterval(15000);
            // The setters store values that the getters return unchanged, so they compare exactly.
            Assert.Equal(0.7, core.GetThrottlingAggressiveness());
            Assert.Equal(0.25, core.GetThrottlingSmoothingFactor());
            Assert.Equal(15000, core.GetThrottlingInterval());
        }
    }
}
