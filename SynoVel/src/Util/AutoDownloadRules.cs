using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Objects;
using SynoVel.Config;

namespace SynoVel.Util
{
    /// <summary>
    /// The rules of the automatic download: which received transfers are downloaded, and into
    /// which folder.
    /// </summary>
    static class AutoDownloadRules
    {
        /// <summary>
        /// The transfers sent at or after the start time (Unix time; 0 means all) that are neither
        /// expired nor downloaded or cancelled already.
        /// </summary>
        public static List<Transfer> SelectTransfersToDownload(IEnumerable<Transfer> received, long startTime)
        {
            return received.Where(t => t.sentdate >= startTime && !t.isexpired && !SynoVelConfig.IsTransferAlreadyDownloaded(t.id) && !SynoVelConfig.IsTransferAlreadyCancelled(t.id)).ToList();
        }

        /// <summary>
        /// The download path joined with the folder structure, whose placeholders are filled from
        /// the transfer: &lt;domain&gt;, &lt;emailfrom&gt;, &lt;datesent&gt;, &lt;subject&gt;,
        /// &lt;id&gt;, &lt;emailto&gt;, and each company custom field by its label. Characters
        /// that a folder name can't hold become '_', and empty folder names are left out.
        /// </summary>
        public static string GetDownloadFolder(string downloadPath, string folderStructure, Transfer transfer, IEnumerable<CustomField> companyFields)
        {
            var from = transfer.from ?? "";
            var values = new Dictionary<string, string>
            {
                { "domain", from.Contains("@") ? from.Substring(from.IndexOf('@') + 1) : "" },
                { "emailfrom", from },
                { "datesent", SynoVelUtil.ToDateTime(transfer.sentdate).ToString("yyyy-MM-dd hh mm tt", CultureInfo.InvariantCulture) },
                { "subject", transfer.subject ?? "" },
                { "id", transfer.id },
                { "emailto", string.Join(", ", transfer.to ?? new List<string>()) },
            };
            foreach (var field in companyFields.Where(f => !values.ContainsKey(f.label)))
            {
                string value = null;
                if (transfer.customfields != null) transfer.customfields.TryGetValue(field.label, out value);
                values[field.label] = value ?? "";
            }
            var folders = (folderStructure ?? "").Split('\\', '/').Select(folder =>
            {
                foreach (var value in values) folder = folder.Replace("<" + value.Key + ">", value.Value);
                return string.Concat(folder.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)).Trim();
            }).Where(folder => folder.Length > 0);
            return Path.Combine(new[] { downloadPath }.Concat(folders).ToArray());
        }
    }
}
