/*
 * Tests that config values persist across a settings reload, that Reset clears them back to
 * defaults, and how the version string is formatted. They change shared static config and stored
 * settings. The "server" collection keeps them from running in parallel with other tests in that
 * collection.
 */
using System;
using SynoVel.Config;
using SynoVel.Properties;
using Xunit;

namespace SynoVel.Tests
{
    [Collection("server")]
    public class SynoVelConfigTests
    {
        [Fact]
        public void TransferListsKeepEachIdOnceAcrossASaveAndReload()
        {
            // Random GUIDs in "N" format (32 hex digits, no dashes) keep these ids apart from
            // entries left in stored settings by earlier runs.
            var downloaded = Guid.NewGuid().ToString("N");
            var cancelled = Guid.NewGuid().ToString("N");
            SynoVelConfig.AddToListOfDownloadedTransfers(downloaded);
            // The same id is added twice, yet the single removal below must still leave it not
            // downloaded.
            SynoVelConfig.AddToListOfDownloadedTransfers(downloaded);
            SynoVelConfig.AddToListOfCancelledTransfers(cancelled);
            // Reload rereads the stored settings, so the checks below see only what the add calls
            // saved.
            Settings.Default.Reload();

            Assert.True(SynoVelConfig.IsTransferAlreadyDownloaded(downloaded));
            Assert.True(SynoVelConfig.IsTransferAlreadyCancelled(cancelled));
            // A cancelled id must not show up in the downloaded list.
            Assert.False(SynoVelConfig.IsTransferAlreadyDownloaded(cancelled));
            SynoVelConfig.RemoveFromListOfDownloadedTransfers(downloaded);
            Assert.False(SynoVelConfig.IsTransferAlreadyDownloaded(downloaded));
        }

        [Fact]
        public void ResetRestoresTheDefaults()
        {
            SynoVelConfig.LoginToken = "some-token";
            SynoVelConfig.AddToListOfCancelledTransfers("cancelled-before-reset");
            SynoVelConfig.Reset();
            Assert.Equal("", SynoVelConfig.LoginToken);
            Assert.False(SynoVelConfig.IsTransferAlreadyCancelled("cancelled-before-reset"));
            // Only a lower bound is asserted, so any default of one or more passes.
            Assert.True(SynoVelConfig.MaxNumberOfSimultaneousUploads >= 1);
        }

        [Fact]
        public void VersionStringHasFourDecimalsAndADot()
        {
            // The invariant culture keeps a dot as the separator, and "0.0000" always prints four
            // decimals, so 1.5 becomes "1.5000".
            Assert.Equal("SynoVel " + SynoVelConfig.Version.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture), SynoVelConfig.GetProgramNameAndVersion());
            Assert.Matches(@"^\d+\.\d{4}$", SynoVelConfig.GetVersionString());
        }
    }
}
