/*
 * Describes a vision lamp on RS-232. It keeps no data beyond the serial connection handled by
 * Rs232DeviceDescriptor.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class VisionLampDescriptor : Rs232DeviceDescriptor
    {
        public VisionLampDescriptor(Rs232ConnectionDescriptor connection) : base(connection, HardwareDeviceType.VisionLamp) {}

        public VisionLampDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc){}
    }
}
