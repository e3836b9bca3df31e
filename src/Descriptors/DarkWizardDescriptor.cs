/*
 * Describes a DarkWizard device addressed over USB. It keeps no extra data; the address connection
 * is its whole state.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class DarkWizardDescriptor : AddressDeviceDescriptor
    {
        public DarkWizardDescriptor(UsbAddrConnectionDescriptor connection) : base(connection, HardwareDeviceType.DarkWizard) {}

        public DarkWizardDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            // Re-reads the connection that the base constructor already read through the virtual
            // UpdateEditableData call.
            UpdateEditableData();
        }
    }
}
