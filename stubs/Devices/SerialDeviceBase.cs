// Stand-in for the shared part of the devices on a serial port (vision lamp, Spectrum, scanner):
// keeps the device's state in memory; no serial port.
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Devices;

public abstract class SerialDeviceBase : IDevice
{
    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public abstract HardwareDeviceType DeviceType { get; }

    public string ComPort { get; private set; } = string.Empty;
    public int Baudrate { get; private set; }

    public void SetPortProperties(string comPort, int baudrate)
    {
        ComPort = comPort;
        Baudrate = baudrate;
    }

    public void Connect()
    {
        if (string.IsNullOrWhiteSpace(ComPort))
            throw new InvalidOperationException($"Cannot open the {DeviceType}: no COM port.");

        IsConnected = true;
    }

    public void Kill() => IsConnected = false;
}
