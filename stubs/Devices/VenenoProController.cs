// Stand-in for the V32 Pro controller (TCP): keeps the device's state in memory; no sockets.
namespace GALMEZA.Hardware.Devices.VenenoPro;

public class VenenoProController : StateMachineControllerBase
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.VenenoPro;
}
