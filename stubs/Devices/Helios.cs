// Stand-in for the Helios board (USB, by address): keeps the device's state in memory; no USB.
using GALMEZA.Hardware.Enums;

namespace GALMEZA.Hardware.Devices;

public class Helios : UsbBoardBase
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.Helios;

    public Helios() => BoardType = UsbBoardType.Helios;
}
