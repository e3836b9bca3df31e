// Stand-in for the Rigel controller (TCP): keeps the device's state in memory; no sockets.
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Devices;

public class RigelController : IDevice
{
    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public HardwareDeviceType DeviceType => HardwareDeviceType.Rigel;

    public string IP { get; }
    public int Port { get; }

    /// <summary>The timeout the last Connect was given.</summary>
    public int ConnectTimeout { get; private set; }

    public RigelController(string ip, int port)
    {
        IP = ip;
        Port = port;
    }

    public void Connect(bool requestTtlStatus, int timeoutMs)
    {
        if (string.IsNullOrWhiteSpace(IP) || Port <= 0)
            throw new InvalidOperationException($"Cannot connect to Rigel at '{IP}:{Port}'.");

        ConnectTimeout = timeoutMs;
        IsConnected = true;
    }

    public void Disconnect() => IsConnected = false;
}
