/*
 * Descriptor for XOC controllers: the state-machine descriptor fixed to the XOC device type, built
 * either from typed device and PC endpoints or from a devices-file entry.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class XocDescriptor : StateMachineDeviceDescriptor
    {
        public XocDescriptor(TcpConnectionDescriptor devConn, TcpConnectionDescriptor pcConn, string IOmapPath) : base(devConn, pcConn, IOmapPath, HardwareDeviceType.XOC) {}

        public XocDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            UpdateEditableData();
        }

    }
}
