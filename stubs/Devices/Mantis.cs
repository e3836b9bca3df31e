// Stand-in for the Mantis board (USB, by address): keeps the device's state in memory; no USB.
using GALMEZA.Hardware.Enums;

namespace GALMEZA.Hardware.Devices;

public class Mantis : UsbBoardBase
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.Mantis;

    public Mantis() => BoardType = UsbBoardType.Mantis;
}
