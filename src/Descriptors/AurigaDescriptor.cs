/*
 * Describes an Auriga device addressed over USB. It stores no data of its own beyond the address
 * connection.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class AurigaDescriptor : AddressDeviceDescriptor
    {
        public AurigaDescriptor(UsbAddrConnectionDescriptor connection) : base(connection, HardwareDeviceType.Auriga) {}

        public AurigaDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            // Reads the connection again; the base constructor has already run UpdateEditableData
            // through the virtual call.
            UpdateEditableData();
        }
    }
}
