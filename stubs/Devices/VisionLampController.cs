// Stand-in for the vision lamp controller (RS232): keeps the device's state in memory; no serial port.
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Devices;

public class VisionLampController : IDevice
{
    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public HardwareDeviceType DeviceType => HardwareDeviceType.VisionLamp;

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
            throw new InvalidOperationException("Cannot open the vision lamp: no COM port.");

        IsConnected = true;
    }

    public void Kill() => IsConnected = false;
}
