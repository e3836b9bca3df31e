using GALMEZA.CommonModels.Enums;

namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// Raised by a controller when one of its inputs changes: which input and its new value.
    /// </summary>
    public delegate void HardwareDeviceEvent(IODeviceType deviceType, int address, int value);
}
