// Stand-in for the shared part of the V32-family controllers (TCP): keeps the device's state in memory; no sockets.
using GALMEZA.CommonModels.Enums;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Devices;

public abstract class VenenoDeviceBase : IStateMachineDevice
{
    private readonly Dictionary<(IODeviceType, int), int> _inputs = [];
    private readonly Dictionary<(IODeviceType, int), int> _outputs = [];
    private bool _inputEvents;

    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public abstract HardwareDeviceType DeviceType { get; }

    public string IP { get; private set; } = string.Empty;
    public int Port { get; private set; }
    public string ServerIP { get; private set; } = string.Empty;
    public int ServerPort { get; private set; }

    /// <summary>The timeout the last Connect was given.</summary>
    public int ConnectTimeout { get; private set; }

    /// <summary>Every state-machine signal sent, in order.</summary>
    public List<uint> SentSignals { get; } = [];

    public event Action<string, int>? OnConnected;
    public event Action<string, int>? OnDisconnected;
    public event HardwareDeviceEvent? OnInputChangeEv;

    public event Action<string, int>? OnV32Connected
    {
        add => OnConnected += value;
        remove => OnConnected -= value;
    }

    public event Action<string, int>? OnV32Disconnected
    {
        add => OnDisconnected += value;
        remove => OnDisconnected -= value;
    }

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

    public void Connect(bool requestTtlStatus, int timeout = -1)
    {
        if (string.IsNullOrWhiteSpace(IP) || Port <= 0)
            throw new InvalidOperationException($"Cannot connect to {DeviceType} at '{IP}:{Port}'.");

        ConnectTimeout = timeout;
        IsConnected = true;
        OnConnected?.Invoke(IP, Port);
    }

    public void Disconnect()
    {
        if (!IsConnected)
            return;

        IsConnected = false;
        OnDisconnected?.Invoke(IP, Port);
    }

    public void SetInputEvents(bool enabled) => _inputEvents = enabled;

    public void SMSignalSend(uint signal, int data) => SentSignals.Add(signal);

    public int GetInputPort(IODeviceType deviceType, int address) => _inputs.GetValueOrDefault((deviceType, address));

    /// <summary>
    /// World: an input of the controller changes; the change is reported while input events are on.
    /// </summary>
    public void SetInput(IODeviceType deviceType, int address, int value)
    {
        _inputs[(deviceType, address)] = value;
        if (_inputEvents)
            OnInputChangeEv?.Invoke(deviceType, address, value);
    }

    protected int ReadOutput(IODeviceType deviceType, int address) => _outputs.GetValueOrDefault((deviceType, address));

    protected void WriteOutput(IODeviceType deviceType, int address, int value) => _outputs[(deviceType, address)] = value;

    protected void WriteOutputBit(IODeviceType deviceType, int address, int bit, bool state)
    {
        int latch = ReadOutput(deviceType, address);
        WriteOutput(deviceType, address, state ? latch | (1 << bit) : latch & ~(1 << bit));
    }
}
