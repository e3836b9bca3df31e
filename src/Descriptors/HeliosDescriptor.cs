/*
 * Describes a Helios device addressed over USB. It holds no data of its own beyond the address
 * connection.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class HeliosDescriptor : AddressDeviceDescriptor
    {
        public HeliosDescriptor(UsbAddrConnectionDescriptor connection) : base(connection, HardwareDeviceType.Helios) {}

        public HeliosDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            // Reads the connection again after the base constructor's virtual UpdateEditableData
            // call.
            UpdateEditableData();
        }
    }
}
