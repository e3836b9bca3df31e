/*
 * Turns a connection string back into the descriptor that produced it: the text before the first
 * colon selects the kind, and each kind parses the rest by its own rule. The prefix constants are
 * the same ones the descriptors' ToConnectionString methods write, so writing and reading use one
 * format. Text that breaks any rule yields null instead of an exception.
 */
using System.Globalization;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.CommonModels.Connection
{
    /// <summary>
    /// Reads a connection string, "&lt;kind&gt;:&lt;fields&gt;", back into its connection descriptor.
    /// </summary>
    public static class ConnectionParser
    {
        public const string TcpPrefix = "TCP";
        public const string Rs232Prefix = "RS232";
        public const string UsbAddressPrefix = "USBADDR";
        public const string UsbSerialNumberPrefix = "USBSN";
        public const string EthernetIPPrefix = "ENIP";

        /// <summary>
        /// Returns the descriptor the text describes, or null when the text is not a connection string.
        /// </summary>
        public static IConnectionDescriptor? GetConnectionData(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            // Splitting at the first colon keeps fields such as "COM3:9600" whole; a leading colon
            // (sep 0) or no colon (-1) means there is no kind.
            int sep = text.IndexOf(':');
            if (sep <= 0)
                return null;

            string kind = text[..sep];
            string fields = text[(sep + 1)..];

            return kind switch
            {
                TcpPrefix when TrySplitLast(fields, out var ip, out var port) && TryParseInt(port, out var tcpPort) =>
                    new TcpConnectionDescriptor { IPAddress = ip, Port = tcpPort },
                Rs232Prefix when TrySplitLast(fields, out var com, out var baud) && TryParseInt(baud, out var baudrate) =>
                    new Rs232ConnectionDescriptor { COMPort = com, Baudrate = baudrate },
                UsbAddressPrefix when uint.TryParse(fields, NumberStyles.None, CultureInfo.InvariantCulture, out var address) =>
                    new UsbAddrConnectionDescriptor { Address = address },
                UsbSerialNumberPrefix when fields.Length > 0 =>
                    new UsbSNConnectionDescriptor { SerialNumber = fields },
                EthernetIPPrefix when fields.Length > 0 =>
                    new EthernetIPConnectionDescriptor { IPAddress = fields },
                _ => null
            };
        }

        private static bool TrySplitLast(string fields, out string head, out string tail)
        {
            // The last colon is used, so the head may itself contain colons; a colon at index 0
            // counts as failure and both outputs are left empty.
            int sep = fields.LastIndexOf(':');
            head = sep > 0 ? fields[..sep] : string.Empty;
            tail = sep > 0 ? fields[(sep + 1)..] : string.Empty;
            return sep > 0;
        }

        /// <summary>
        /// NumberStyles.None rejects signs, spaces and group separators, so "-1" or " 80" fail.
        /// </summary>
        private static bool TryParseInt(string text, out int value) =>
            int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
    }
}
