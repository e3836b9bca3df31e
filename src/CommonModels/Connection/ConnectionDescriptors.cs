using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.CommonModels.Connection
{
    /// <summary>
    /// TCP endpoint: "TCP:&lt;ip&gt;:&lt;port&gt;".
    /// </summary>
    public class TcpConnectionDescriptor : IConnectionDescriptor
    {
        public string IPAddress { get; set; } = string.Empty;
        public int Port { get; set; }

        public string ToConnectionString() => $"{ConnectionParser.TcpPrefix}:{IPAddress}:{Port}";
    }

    /// <summary>
    /// Serial port: "RS232:&lt;port&gt;:&lt;baud rate&gt;".
    /// </summary>
    public class Rs232ConnectionDescriptor : IConnectionDescriptor
    {
        public string COMPort { get; set; } = string.Empty;
        public int Baudrate { get; set; }

        public string ToConnectionString() => $"{ConnectionParser.Rs232Prefix}:{COMPort}:{Baudrate}";
    }

    /// <summary>
    /// A USB device, found by its address or by its serial number.
    /// </summary>
    public abstract class UsbConnectionDescriptor : IConnectionDescriptor
    {
        public abstract string ToConnectionString();
    }

    /// <summary>
    /// USB device by address: "USBADDR:&lt;address&gt;".
    /// </summary>
    public class UsbAddrConnectionDescriptor : UsbConnectionDescriptor
    {
        public uint Address { get; set; }

        public override string ToConnectionString() => $"{ConnectionParser.UsbAddressPrefix}:{Address}";
    }

    /// <summary>
    /// USB device by serial number: "USBSN:&lt;serial number&gt;".
    /// </summary>
    public class UsbSNConnectionDescriptor : UsbConnectionDescriptor
    {
        public string SerialNumber { get; set; } = string.Empty;

        public override string ToConnectionString() => $"{ConnectionParser.UsbSerialNumberPrefix}:{SerialNumber}";
    }

    /// <summary>
    /// EtherNet/IP device: "ENIP:&lt;ip&gt;".
    /// </summary>
    public class EthernetIPConnectionDescriptor : IConnectionDescriptor
    {
        public string IPAddress { get; set; } = string.Empty;

        public string ToConnectionString() => $"{ConnectionParser.EthernetIPPrefix}:{IPAddress}";
    }
}
