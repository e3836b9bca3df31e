// Stand-in for the Jupiter controller (TCP): keeps the device's state in memory; no sockets.
namespace GALMEZA.Hardware.Devices.Jupiter;

public class JupiterController : StateMachineControllerBase
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.Jupiter;
}
