// Stand-in for a generic serial (UART) device (RS232): keeps the device's state in memory; no serial port.
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Comm.Uart;

public class GenericUartDevice : IDevice
{
    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public HardwareDeviceType DeviceType => HardwareDeviceType.GenericUart;

    public string COMPort { get; private set; } = string.Empty;
    public int Baudrate { get; private set; }
    public string Delimiter { get; private set; } = string.Empty;

    public void SetProperties(string comPort, int baudrate, string delimiter)
    {
        COMPort = comPort;
        Baudrate = baudrate;
        Delimiter = delimiter;
    }

    public void Connect()
    {
        if (string.IsNullOrWhiteSpace(COMPort))
            throw new InvalidOperationException("Cannot open the serial device: no COM port.");

        IsConnected = true;
    }

    public void Kill() => IsConnected = false;
}
