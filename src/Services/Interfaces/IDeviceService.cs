using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Interfaces;
using System.Collections;

namespace GALMEZA.Hardware.Services.Interfaces
{
    /// <summary>
    /// Defines base device service interface functions and properties.
    /// </summary>
    public interface IDeviceService
    {
        /// <summary>
        /// Event for main controller notification purposes - when the scanner service opens a new device connection.
        /// </summary>
        event EventHandler OnDeviceConnected;

        /// <summary>
        /// Event for main controller notification purposes - when the scanner service detects a closed device connection.
        /// </summary>
        event EventHandler OnDeviceDisconnected;

        /// <summary>
        /// Event for main controller notification purposes - when the scanner service has problems opening a device connection.
        /// </summary>
        event EventHandler OnDeviceOpenError;

        /// <summary>
        /// Event for main controller notification purposes - when the scanner service has problems closing a device connection.
        /// </summary>
        event EventHandler OnDeviceCloseError;

        /// <summary>
        /// Gets the device count
        /// </summary>
        int DevCount { get; }

        HardwareDeviceType DeviceType { get; }

        /// <summary>
        /// Initializes all devices, and opens communications.
        /// </summary>
        void OpenAllDevices();

        /// <summary>
        /// Kills all devices.
        /// </summary>
        void KillDevices();

        void UpdateDevices(ICollection<int> devicesToPreserveIdSet);

        int GetNumDevices(int hwContext);

        IEnumerable<IDevice?> GetDeviceList();

        IEnumerable<IEditableHardwareDescriptor> GetDeviceDescriptorsOrderedById();

        void SetDeviceDescriptors(IEnumerable<IEditableHardwareDescriptor> devicesDescriptors);

        Type GetDescriptorType();
    }
}
