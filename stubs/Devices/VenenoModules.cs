// Stand-in for the Veneno modules board (USB, by address; its board type is handed on from the descriptor):
// keeps the device's state in memory; no USB.
namespace GALMEZA.Hardware.Devices;

public class VenenoModules : UsbBoardBase
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.VenenoModules;
}
