using GALMEZA.CommonModels.Enums;

namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// Checks of the device indexes and I/O device types that the I/O services are given.
    /// </summary>
    public static class DeviceValidation
    {
        public static bool IsValidDeviceIndex(int deviceIndex, int deviceCount)
        {
            return deviceIndex >= 0 && deviceIndex < deviceCount;
        }

        /// <summary>
        /// True for a defined I/O device type on a controller type that has I/O.
        /// </summary>
        public static bool IsValidIODeviceType(HardwareDeviceType controllerType, IODeviceType ioDeviceType)
        {
            return Enum.IsDefined(ioDeviceType)
                && controllerType is HardwareDeviceType.Veneno or HardwareDeviceType.VenenoPro
                    or HardwareDeviceType.Veneno32Pro or HardwareDeviceType.Jupiter;
        }

        public static bool IsValidIODevice(HardwareDeviceType serviceType, IODeviceType ioDeviceType, int deviceIndex, int deviceCount)
        {
            return IsValidIODeviceType(serviceType, ioDeviceType) && IsValidDeviceIndex(deviceIndex, deviceCount);
        }
    }
}
