/*
 * Abstract base for hardware device services that declares what each concrete service must supply:
 * lifecycle calls to open, update and kill devices, a device count, four events, and device and
 * descriptor type queries. It derives from BindableBase. The two explicit IDeviceService
 * descriptor members forward to the DeviceServiceManager singleton, keyed by this service's
 * DeviceType.
 */
using System;
using System.Collections.Generic;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.MVVM;
using GALMEZA.Hardware.Services.Interfaces;
using GALMEZA.Utilities;

namespace GALMEZA.Hardware.Services
{
    public abstract class DeviceServiceBase : BindableBase, IDeviceService
    {
		#region INTERFACE IMPLEMENTATIONS
		public abstract int DevCount { get; }
        /// <summary>
        /// Implemented explicitly, so these two members are reachable only through an
        /// IDeviceService reference.
        /// </summary>
        IEnumerable<IEditableHardwareDescriptor> IDeviceService.GetDeviceDescriptorsOrderedById () => DeviceServiceManager.Instance.GetDeviceDescriptorsOrderedById ( DeviceType );
        void IDeviceService.SetDeviceDescriptors ( IEnumerable<IEditableHardwareDescriptor> devicesDescriptors ) => DeviceServiceManager.Instance.SetDeviceDescriptors<IEditableHardwareDescriptor>( DeviceType, devicesDescriptors );
        public abstract event EventHandler OnDeviceConnected;
        public abstract event EventHandler OnDeviceDisconnected;
        public abstract event EventHandler OnDeviceOpenError;
        public abstract event EventHandler OnDeviceCloseError;
        public abstract HardwareDeviceType DeviceType { get; }
        #endregion INTERFACE IMPLEMENTATIONS

        #region PUBLIC METHODS
        public abstract void OpenAllDevices ();
        public abstract void KillDevices ();
        public abstract void UpdateDevices ( ICollection<int> devicesToPreserveIdSet );
        public abstract Type GetDeviceType ();
        public abstract Type GetDescriptorType ();
        public abstract IEnumerable<IDevice> GetDeviceList ();
        /// <summary>
        /// The default ignores hwContext and returns DevCount.
        /// </summary>
        public virtual int GetNumDevices ( int hwContext ) => DevCount;
        #endregion PUBLIC METHODS
    }
}
