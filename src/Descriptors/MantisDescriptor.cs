/*
 * Describes a Mantis device addressed over USB. It adds no data beyond the address connection.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Descriptors
{
    public class MantisDescriptor : AddressDeviceDescriptor
    {
        public MantisDescriptor(UsbAddrConnectionDescriptor connection) : base(connection, HardwareDeviceType.Mantis) { }

        public MantisDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            // Reads the connection again after the base constructor's virtual UpdateEditableData
            // call.
            UpdateEditableData();
        }
    }
}
