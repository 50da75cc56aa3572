// Part of the stand-in for the Dorvelix API client library.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DorvelixPublicCommon
{
    public static class PublicCommonUtil
    {
        private static readonly Regex EmailSyntax = new Regex(@"^[^@\s,;<>]+@[^@\s,;<>]+\.[^@\s,;<>.]+$");

        public static bool IsEmailSyntaxValid(string email)
        {
            return email != null && EmailSyntax.IsMatch(email.Trim());
        }

        /// <summary>A byte count in the largest unit that keeps it at or above 1, for example "1.5 MB".</summary>
        public static string BytesToString(long bytes)
        {
            return ToUnits(bytes, new[] { "B", "KB", "MB", "GB", "TB" });
        }

        /// <summary>A bit count in the same way, for example "1.6 Mbit".</summary>
        public static string BitsToString(long bits)
        {
            return ToUnits(bits, new[] { "bit", "Kbit", "Mbit", "Gbit", "Tbit" });
        }

        private static string ToUnits(long value, string[] units)
        {
            double scaled = value;
            int unit = 0;
            while (Math.Abs(scaled) >= 1024 && unit < units.Length - 1)
            {
                scaled /= 1024;
                unit++;
            }
            return scaled.ToString(unit == 0 ? "0" : "0.#", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        public static long ToUnixTime(DateTime time)
        {
            return new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds();
        }
    }
}
