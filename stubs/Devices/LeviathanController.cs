// Stand-in for the Leviathan device (TCP, device and PC endpoints): keeps the device's state in memory; no sockets.
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Devices;

public class LeviathanController : IDevice
{
    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public HardwareDeviceType DeviceType => HardwareDeviceType.Leviathan;

    public string IP { get; private set; } = string.Empty;
    public int Port { get; private set; }
    public string ServerIP { get; private set; } = string.Empty;
    public int ServerPort { get; private set; }

    public event Action<string, int>? OnLeviathanConnected;
    public event Action<string, int>? OnLeviathanDisconnected;

    public void SetClientProperties(string ip, int port)
    {
        IP = ip;
        Port = port;
    }

    public void SetServerProperties(int port, string ip)
    {
        ServerPort = port;
        ServerIP = ip;
    }

    public void Connect()
    {
        if (string.IsNullOrWhiteSpace(IP))
        {
            throw new InvalidOperationException("Leviathan has no IP address to connect to.");
        }

        IsConnected = true;
        OnLeviathanConnected?.Invoke(IP, Port);
    }

    public void Disconnect()
    {
        if (!IsConnected)
        {
            return;
        }

        IsConnected = false;
        OnLeviathanDisconnected?.Invoke(IP, Port);
    }
}
