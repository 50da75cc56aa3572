/*
 * Checks two static rules of AutoDownloadRules against the server collection. The first is how a
 * folder template with placeholders expands into a download path for a transfer. The second is
 * which received transfers are picked, given a start time and the downloaded and cancelled lists
 * kept by SynoVelConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Objects;
using SynoVel.Config;
using SynoVel.Util;
using Xunit;

namespace SynoVel.Tests
{
    [Collection("server")]
    public class AutoDownloadRulesTests
    {
        [Fact]
        public void FolderStructurePlaceholdersAreFilledFromTheTransfer()
        {
            var transfer = new Transfer
            {
                id = "abc123",
                from = "anna@studio.example",
                to = new List<string> { "bo@example.com", "ada@example.com" },
                subject = "Plans",
                sentdate = PublicCommonUtil.ToUnixTime(new DateTime(2026, 3, 4, 15, 5, 0, DateTimeKind.Local)),
                customfields = new Dictionary<string, string> { { "Project", "P-7" } }
            };
            var companyFields = new[] { new CustomField { label = "Project" }, new CustomField { label = "Department" } };

            // Both separators act as separators: the expected value is a Path.Combine of the
            // parts. For example, <domain> gives the text after the sender's "@", 15:05 on the
            // send date shows as "03 05 PM", and recipients are joined with ", ". Department has
            // no value in the transfer, and no folder appears for it.
            var folder = AutoDownloadRules.GetDownloadFolder("downloads", "<domain>\\<emailfrom>/<datesent> <subject>\\<Project>\\<Department>\\<id> <emailto>", transfer, companyFields);

            Assert.Equal(Path.Combine("downloads", "studio.example", "anna@studio.example", "2026-03-04 03 05 PM Plans", "P-7", "abc123 bo@example.com, ada@example.com"), folder);
        }

        [Fact]
        public void OnlyTransfersSinceTheStartTimeThatAreNeitherExpiredDownloadedNorCancelledAreSelected()
        {
            Transfer old = new Transfer { id = Guid.NewGuid().ToString("N"), sentdate = 100 };
            Transfer downloaded = new Transfer { id = Guid.NewGuid().ToString("N"), sentdate = 300 };
            Transfer cancelled = new Transfer { id = Guid.NewGuid().ToString("N"), sentdate = 300 };
            Transfer fresh = new Transfer { id = Guid.NewGuid().ToString("N"), sentdate = 200 };
            Transfer expired = new Transfer { id = Guid.NewGuid().ToString("N"), sentdate = 300, isexpired = true };
            // The lists persist through SynoVelConfig, so fresh GUID ids keep entries from earlier
            // runs from matching these transfers.
            SynoVelConfig.AddToListOfDownloadedTransfers(downloaded.id);
            SynoVelConfig.AddToListOfCancelledTransfers(cancelled.id);
            var received = new[] { old, downloaded, cancelled, fresh, expired };

            // With a start of 200, "old" is too early, "downloaded" and "cancelled" are in the
            // lists, and "expired" is flagged. Only "fresh", sent exactly at 200, passes, so the
            // bound is inclusive. With 0, "old" also passes, in input order.
            Assert.Equal(new[] { fresh }, AutoDownloadRules.SelectTransfersToDownload(received, 200));
            Assert.Equal(new[] { old, fresh }, AutoDownloadRules.SelectTransfersToDownload(received, 0));
        }
    }
}
