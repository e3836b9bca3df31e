// Stand-in for the vision lamp controller (RS232): keeps the device's state in memory; no serial port.
namespace GALMEZA.Hardware.Devices;

public class VisionLampController : SerialDeviceBase
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.VisionLamp;
}
