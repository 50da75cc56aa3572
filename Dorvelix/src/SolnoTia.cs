/*
 * Wraps one native client object in a managed class. The constructor gets a pointer from
 * Module1.CreateClient, and almost every instance method passes that pointer and its own arguments
 * to the Module1 function of the same name. The static methods call Module1 with no client, so
 * they need no instance. The transfer methods first store the caller's delegates in public fields
 * and then give Module1 delegates bound to those same objects. Dispose destroys and deletes the
 * native client, then sets the pointer to zero, and any later instance call forwards that zero
 * pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Dorvelix
{
    public class SolnoTia : IDisposable
    {
        /// <summary>
        /// U1 marshals the bool as a single byte on the native side.
        /// </summary>
        public unsafe delegate void ProgressCallbackCppDelegate(std.basic_string* transferId, Int64 numberOfFilesUploaded, Int64 bytesSkipped, double totalMBytesPerSec, double MBytesPerSecAvg, double MBytesPerSecActual, int requestRetriesCount, Int64 fileCompletedIndex, [MarshalAs(UnmanagedType.U1)] bool isCompleted, std.basic_string* uploadToken);
        public delegate void ProgressCallbackNETDelegate(long numberOfFilesUploaded, long bytesSkipped, double totalMBytesPerSec, double MBytesPerSecAvg, double MBytesPerSecActual, int requestRetriesCount, long fileCompletedIndex, [MarshalAs(UnmanagedType.U1)] bool isCompleted, String uploadToken);
        /// <summary>
        /// Both UploadTransferAsync and DownloadTransferAsync overwrite this field, so it only
        /// holds the progress delegate from the most recent call.
        /// </summary>
        public ProgressCallbackNETDelegate ProgressCallbackInstanceNET;

        public unsafe delegate void CompleteCallbackCppDelegate(std.basic_string* reserved, std.basic_string* transferId, std.basic_string* transferUrl);
        public delegate void CompleteCallbackNETDelegate(string transferId, string transferUrl);
        public CompleteCallbackNETDelegate CompleteCallbackInstanceNET;

        public unsafe delegate void ExceptionCallbackCppDelegate(std.basic_string* reserved, std.exception* ex);
        public delegate void ExceptionCallbackNETDelegate(Exception ex);
        public ExceptionCallbackNETDelegate ExceptionCallbackInstanceNET;

        public unsafe delegate void DownloadCompleteCallbackCppDelegate(std.basic_string* downloadUrl);
        public delegate void DownloadCompleteCallbackNETDelegate();
        public DownloadCompleteCallbackNETDelegate DownloadCompleteCallbackInstanceNET;

        public delegate void GlobalStaticticsCallbackCppDelegate(Int64 bytesPerSecUpload, Int64 totalBytesUploaded, Int64 bytesPerSecDownload, Int64 totalBytesDownloaded);
        public delegate void GlobalStaticticsCallbackNETDelegate(Int64 bytesPerSecUpload, Int64 totalBytesUploaded, Int64 bytesPerSecDownload, Int64 totalBytesDownloaded);
        public GlobalStaticticsCallbackNETDelegate GlobalStaticticsCallbackInstanceNET;

        /// <summary>
        /// Set once in the constructor and zeroed by DeleteClient. It is never reassigned to a new
        /// client.
        /// </summary>
        private unsafe dorvelix.Client* client; // Ptr to Cpp class 'Client'

        public unsafe SolnoTia(string version)
        {
            // The returned pointer is stored without any check. A zero result would be passed on
            // as is by every instance method.
            this.client = Module1.CreateClient(version);
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the explicit Dispose path releases the native client; with disposing false
            // nothing is freed here.
            if (disposing)
            {
                this.DeleteClient();
            }
        }

    private unsafe void DeleteClient()
    {
      // This guard lets DeleteClient run on a client that was never created, or was already
      // released, without freeing anything.
      if (this.client != null)
      {
        // Module1.DestroyClient receives the pointer before delete releases its memory; swapping
        // these two calls would hand it freed memory.
        Module1.DestroyClient(this.client);
        Module1.delete(this.client, 16U);
      }
      // Zeroing the field after freeing means a second call finds a zero pointer and skips the
      // free, so repeated Dispose never deletes the native client twice.
      this.client = null;
    }

    public string Ping(string str)
    {
      // Never touches the native client, so it works the same after Dispose.
      return "Pong: " + str;
    }

    public unsafe int GetPacketSize()
    {
      // Passes the current client pointer as is; after Dispose it is zero.
      return Module1.GetPacketSize(this.client);
    }

    public unsafe double GetThrottlingAggressiveness()
    {
      return Module1.GetThrottlingAggressiveness(this.client);
    }

    public unsafe int GetThrottlingInterval()
    {
      return (int) Module1.GetThrottlingInterval(this.client);
    }

    public unsafe double GetThrottlingSmoothingFactor()
    {
      return Module1.GetThrottlingSmoothingFactor(this.client);
    }

    public unsafe void SetThrottlingAggressiveness(double aggressiveness)
    {
      Module1.SetThrottlingAggressiveness(this.client, aggressiveness);
    }

    public unsafe void SetThrottlingInterval(int milliseconds)
    {
      Module1.SetThrottlingInterval(this.client, milliseconds);
    }

    public unsafe void SetThrottlingSmoothingFactor(double smoothingFactor)
    {
      Module1.SetThrottlingSmoothingFactor(this.client, smoothingFactor);
    }

    public unsafe void SetUploadLimit(long bytesPerSecond)
    {
      Module1.SetUploadLimit(this.client, bytesPerSecond);
    }

    public unsafe void SetDownloadLimit(long bytesPerSecond)
    {
      Module1.SetDownloadLimit(this.client, bytesPerSecond);
    }

    /// <summary>
    /// Takes no client pointer, so this limit belongs to no single SolnoTia instance.
    /// </summary>
    public static void SetGlobalUploadLimit(long bytesPerSecond)
    {
      Module1.SetGlobalUploadLimit(bytesPerSecond);
    }

    public static void SetGlobalDownloadLimit(long bytesPerSecond)
    {
      Module1.SetGlobalDownloadLimit(bytesPerSecond);
    }

    public unsafe void PauseTransfer()
    {
      Module1.PauseTransfer(this.client);
    }

    public unsafe void ResumeTransfer()
    {
      Module1.ResumeTransfer(this.client);
    }

    public unsafe void CancelTransfer()
    {
      Module1.CancelTransfer(this.client);
    }

    public unsafe void RegisterTransferStatsCallback(GlobalStaticticsCallbackNETDelegate callback)
    {
      this.GlobalStaticticsCallbackInstanceNET = callback;
      // The field is set before Module1 is called. A null callback fails when callback.Invoke is
      // evaluated, after the field has already been overwritten.
      Module1.RegisterTransferStatsCallback(this.client, callback.Invoke);
    }

    public static string InitializeUpload(string loginToken, Dictionary<string, string> files, string to, string from, string subject, string message, bool notify, bool confirmation, int days, string password, string environment)
    {
      // Static, and all its arguments go straight to Module1. The string it returns is passed back
      // unchanged, so it can be called before any client exists.
      return Module1.InitializeUpload(loginToken, files, to, from, subject, message, notify, confirmation, days, password, environment);
    }

    public static string InitializeDownload(string loginToken, string transferId, List<string> fileIds, string savePathOnDisk, string trackId, string password, string environment)
    {
      return Module1.InitializeDownload(loginToken, transferId, fileIds, savePathOnDisk, trackId, password, environment);
    }

    public unsafe void UploadTransferAsync(string loginToken, string transferId, ProgressCallbackNETDelegate progress, CompleteCallbackNETDelegate complete, ExceptionCallbackNETDelegate error)
    {
      // All three fields are assigned before the native call starts, so they hold these delegates
      // by the time Module1.UploadTransferAsync runs.
      this.ProgressCallbackInstanceNET = progress;
      this.CompleteCallbackInstanceNET = complete;
      this.ExceptionCallbackInstanceNET = error;
      // The completion callback passed here uses CompleteCallbackInstanceNET. Progress and
      // exception use fields that DownloadTransferAsync also writes.
      Module1.UploadTransferAsync(this.client, loginToken, transferId, progress.Invoke, complete.Invoke, error.Invoke);
    }

    public unsafe void DownloadTransferAsync(string loginToken, string transferId, ProgressCallbackNETDelegate progress, DownloadCompleteCallbackNETDelegate complete, ExceptionCallbackNETDelegate error)
    {
      // A download started on the same instance after an upload replaces the upload's progress and
      // exception delegates in these fields. The upload's completion delegate stays in its own
      // field.
      this.ProgressCallbackInstanceNET = progress;
      this.DownloadCompleteCallbackInstanceNET = complete;
      this.ExceptionCallbackInstanceNET = error;
      Module1.DownloadTransferAsync(this.client, loginToken, transferId, progress.Invoke, complete.Invoke, error.Invoke);
    }

    /// <summary>
    /// The transfers that the core keeps on disk because they have not completed, also those an
    /// earlier run left.
    /// </summary>
    public static List<OngoingTransfer> GetOngoingTransfers()
    {
      // Each element from Module1 is parsed as JSON into one OngoingTransfer, and the list keeps
      // the source order. An empty sequence gives an empty list.
      return Module1.GetOngoingTransfers().Select(JsonConvert.DeserializeObject<OngoingTransfer>).ToList();
    }

    public static void RemoveOngoingTransfer(string transferId)
    {
      // Static and keyed only by transferId. It needs no client.
      Module1.RemoveOngoingTransfer(transferId);
    }

    public void Dispose()
    {
      // Calls the virtual overload with true, so a subclass override runs first and DeleteClient
      // releases the native client.
      this.Dispose(true);
      // The native client has already been released, so this object does not need finalization.
      GC.SuppressFinalize(this);
    }
    }
}
