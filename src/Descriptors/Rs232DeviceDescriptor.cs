/*
 * Base for devices on an RS-232 serial connection. Its loading constructor runs UpdateEditableData
 * once more after the base constructor's virtual call has already run it.
 */
using GALMEZA.Extensions;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Mathematics;

namespace GALMEZA.Hardware.Descriptors
{
    public abstract class Rs232DeviceDescriptor : EditableHardwareDescriptorBase<Rs232ConnectionDescriptor>
    {
        public Rs232DeviceDescriptor(Rs232ConnectionDescriptor connection, HardwareDeviceType deviceType) : base(deviceType)
        {
            Connection = connection;
        }

        public Rs232DeviceDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            // Subclass overrides also run here a second time, reading their Data keys again.
            UpdateEditableData();
        }
    }
}
