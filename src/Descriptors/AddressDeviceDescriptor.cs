/*
 * Base for devices reached through a UsbAddrConnectionDescriptor. One constructor takes the
 * connection directly; the other rebuilds it from a stored descriptor's connection string.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Extensions;

namespace GALMEZA.Hardware.Descriptors
{
    public abstract class AddressDeviceDescriptor : EditableHardwareDescriptorBase<UsbAddrConnectionDescriptor>
    {
        public AddressDeviceDescriptor(UsbAddrConnectionDescriptor connection, HardwareDeviceType deviceType) : base(deviceType)
        {
            Connection = connection;
        }

        public AddressDeviceDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc) { }
    }
}
