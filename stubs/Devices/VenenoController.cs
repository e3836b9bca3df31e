// Stand-in for the V32 controller (TCP): keeps the device's state in memory; no sockets.
using GALMEZA.CommonModels.Enums;

namespace GALMEZA.Hardware.Devices;

public class VenenoController : VenenoDeviceBase
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.Veneno;

    public int GetOutputLatch(IODeviceType deviceType, int address) => ReadOutput(deviceType, address);

    public void SetOutputLatch(IODeviceType deviceType, int address, int latch) => WriteOutput(deviceType, address, latch);

    public void SetOutputBit(IODeviceType deviceType, int address, int bit, bool state) => WriteOutputBit(deviceType, address, bit, state);
}
