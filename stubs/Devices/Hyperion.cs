// Stand-in for the Hyperion colour-sensing board (USB, by address or serial number): keeps the device's state in memory; no USB.
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Devices;

public class Hyperion : IChromaSense
{
    private List<ChromaValues> _seen = [];
    private readonly Dictionary<uint, ChromaValues> _calibrations = [];

    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public HardwareDeviceType DeviceType => HardwareDeviceType.ChromaSense;

    public string SerialNumber { get; private set; } = string.Empty;
    public int Address { get; private set; }
    public ConnectionMode ConnectionMode { get; private set; }

    public int Scale { get; set; }
    public double Exposure { get; set; }
    public int NumberOfPatterns { get; set; }
    public int SensorCount { get; set; }
    public uint Offset { get; set; }

    public event Action<string, int>? OnInserted;
    public event Action<string, int>? OnRemoved;

    public void Connect(int address)
    {
        if (address <= 0)
            throw new InvalidOperationException("Cannot open the Hyperion: no USB address.");

        Address = address;
        ConnectionMode = ConnectionMode.UsbAddress;
        IsConnected = true;
    }

    public void Connect(string serialNumber)
    {
        if (string.IsNullOrWhiteSpace(serialNumber))
            throw new InvalidOperationException("Cannot open the Hyperion: no serial number.");

        SerialNumber = serialNumber;
        ConnectionMode = ConnectionMode.UsbSN;
        IsConnected = true;
    }

    public void Disconnect() => IsConnected = false;

    /// <summary>
    /// World: what the sensors see from now on, one value per sensor.
    /// </summary>
    public void SeeLight(List<ChromaValues> values) => _seen = values;

    public List<ChromaValues> ReadSensors() => [.. _seen];

    public ChromaValues ReadCalibration(uint sensorIdx) =>
        _calibrations.TryGetValue(sensorIdx, out var calibration) ? calibration : new ChromaValues { Index = sensorIdx };

    public void WriteCalibration(uint sensorIdx, ChromaValues calibration) => _calibrations[sensorIdx] = calibration;

    /// <summary>
    /// World: the board is plugged in (true) or pulled out (false) of the USB bus.
    /// </summary>
    public void SetInserted(bool inserted)
    {
        if (inserted)
            OnInserted?.Invoke(SerialNumber, Address);
        else
            OnRemoved?.Invoke(SerialNumber, Address);
    }
}
