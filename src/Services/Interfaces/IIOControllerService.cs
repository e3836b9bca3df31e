using GALMEZA.CommonModels.Enums;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Services.Interfaces
{
    /// <summary>
    /// Reads and writes the I/O of a service's controllers, chosen by index, and reports input changes.
    /// </summary>
    public interface IIOControllerService
    {
        int GetInputPort(IODeviceType deviceType, int deviceIndex, int address);

        int GetOutputLatch(IODeviceType deviceType, int deviceIndex, int address);

        void SetOutputBit(IODeviceType deviceType, int deviceIndex, int address, int outputIndex, bool state, IOType ioType = IOType.Unknown);

        void SetOutputLatch(IODeviceType deviceType, int deviceIndex, int address, int latch, IOType ioType = IOType.Unknown);

        Task EnableHardwareEventsAsync(bool enabled, HardwareDeviceEvent callback);
    }
}
