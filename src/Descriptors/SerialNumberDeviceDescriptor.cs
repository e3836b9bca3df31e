/*
 * Base for devices reached through a UsbSNConnectionDescriptor. It adds nothing beyond choosing
 * that connection type and forwarding to the base constructors.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Extensions;

namespace GALMEZA.Hardware.Descriptors
{
    public abstract class SerialNumberDeviceDescriptor : EditableHardwareDescriptorBase<UsbSNConnectionDescriptor>
    {
        public SerialNumberDeviceDescriptor(UsbSNConnectionDescriptor connection, HardwareDeviceType deviceType) : base(deviceType)
        {
            Connection = connection;
        }

        public SerialNumberDeviceDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc) { }
    }
}
