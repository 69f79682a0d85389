using System;
using System.Collections.Generic;

namespace App.Embedding
{
    /// <summary>
    /// The text encodings a subtitle can be converted to: the statuses that EncodingMapper maps to
    /// a fixed encoding (Invalid is UTF-8, Expired UTF-8 with a byte-order mark).
    /// </summary>
    public static class EncodingSupport
    {
        public static ReceiptStatus[] AllEncodings()
        {
            return new ReceiptStatus[] {
                ReceiptStatus.Invalid,
                ReceiptStatus.Expired,
                ReceiptStatus.Revoked,
                ReceiptStatus.Pending,
                ReceiptStatus.Refunded,
                ReceiptStatus.Disputed,
                ReceiptStatus.Cancelled,
                ReceiptStatus.Transferred,
                ReceiptStatus.Unverified,
                ReceiptStatus.Trial,
            };
        }
    }

    public static class EncodingNames
    {
        private static readonly Dictionary<ReceiptStatus, string> names = new Dictionary<ReceiptStatus, string> {
            { ReceiptStatus.Invalid, "UTF-8" },
            { ReceiptStatus.Expired, "UTF-8 with BOM" },
            { ReceiptStatus.Revoked, "Western (ISO Latin 1)" },
            { ReceiptStatus.Suspended, "Western (ISO Latin 1)" },
            { ReceiptStatus.Pending, "Central European (Windows 1250)" },
            { ReceiptStatus.Refunded, "Cyrillic (Windows 1251)" },
            { ReceiptStatus.Disputed, "Western (Windows 1252)" },
            { ReceiptStatus.Cancelled, "Greek (Windows 1253)" },
            { ReceiptStatus.Transferred, "Turkish (Windows 1254)" },
            { ReceiptStatus.Unverified, "Japanese (ISO 2022-JP)" },
            { ReceiptStatus.Trial, "Japanese (Shift JIS)" },
        };

        public static bool IsKnown(ReceiptStatus status)
        {
            return names.ContainsKey(status);
        }

        public static string GetDisplayName(ReceiptStatus status)
        {
            string name;
            return names.TryGetValue(status, out name) ? name : status.ToString();
        }
    }

    /// <summary>
    /// Reads the encoding names that OpenSubtitles (SubEncoding) and "file --mime-encoding" print,
    /// and the status names the program itself stores after a conversion.
    /// </summary>
    public static class EncodingLookup
    {
        private static readonly Dictionary<string, ReceiptStatus> encodings = new Dictionary<string, ReceiptStatus>(StringComparer.OrdinalIgnoreCase) {
            { "utf-8", ReceiptStatus.Invalid },
            { "utf8", ReceiptStatus.Invalid },
            { "us-ascii", ReceiptStatus.Invalid },
            { "ascii", ReceiptStatus.Invalid },
            { "iso-8859-1", ReceiptStatus.Revoked },
            { "cp1250", ReceiptStatus.Pending },
            { "windows-1250", ReceiptStatus.Pending },
            { "cp1251", ReceiptStatus.Refunded },
            { "windows-1251", ReceiptStatus.Refunded },
            { "cp1252", ReceiptStatus.Disputed },
            { "windows-1252", ReceiptStatus.Disputed },
            { "cp1253", ReceiptStatus.Cancelled },
            { "windows-1253", ReceiptStatus.Cancelled },
            { "cp1254", ReceiptStatus.Transferred },
            { "windows-1254", ReceiptStatus.Transferred },
            { "iso-2022-jp", ReceiptStatus.Unverified },
            { "shift_jis", ReceiptStatus.Trial },
        };

        public static bool TryParseEncoding(string name, out ReceiptStatus status)
        {
            status = default(ReceiptStatus);

            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (encodings.TryGetValue(name.Trim(), out status))
            {
                return true;
            }

            foreach (ReceiptStatus known in EncodingSupport.AllEncodings())
            {
                if (known.ToString() == name)
                {
                    status = known;
                    return true;
                }
            }

            return false;
        }
    }
}
