// Stand-in for the XOC state-machine controller (TCP): keeps the device's state in memory; no sockets.
using GALMEZA.Hardware.Interfaces;

namespace GALMEZA.Hardware.Devices.XOC;

public delegate void OnXocConnectedEvent(string ip, int port);
public delegate void OnXocDisconnectedEvent(string ip, int port);

public class XocController : IStateMachineDevice
{
    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public HardwareDeviceType DeviceType => HardwareDeviceType.XOC;

    public string IP { get; private set; } = string.Empty;
    public int Port { get; private set; }
    public string ServerIP { get; private set; } = string.Empty;
    public int ServerPort { get; private set; }

    /// <summary>Every state-machine signal sent, in order.</summary>
    public List<uint> SentSignals { get; } = [];

    public event OnXocConnectedEvent? OnXocConnectedEv;
    public event OnXocDisconnectedEvent? OnXocDisconnectedEv;

    public void SetClientProperties(string ip, int port)
    {
        IP = ip;
        Port = port;
    }

    public void SetServerProperties(int port, string ip)
    {
        ServerIP = ip;
        ServerPort = port;
    }

    public void Connect(bool requestTtlStatus)
    {
        if (string.IsNullOrWhiteSpace(IP) || Port <= 0)
            throw new InvalidOperationException($"Cannot connect to XOC at '{IP}:{Port}'.");

        IsConnected = true;
        OnXocConnectedEv?.Invoke(IP, Port);
    }

    public void Disconnect()
    {
        if (!IsConnected)
            return;

        IsConnected = false;
        OnXocDisconnectedEv?.Invoke(IP, Port);
    }

    public void SMSignalSend(uint signal, int data) => SentSignals.Add(signal);
}
