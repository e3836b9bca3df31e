/*
 * Describes a Leviathan device with a TCP device connection and a PC-side TCP endpoint, both
 * handled by DualTcpDeviceDescriptor.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class LeviathanDescriptor : DualTcpDeviceDescriptor
    {
        public LeviathanDescriptor(TcpConnectionDescriptor devConn, TcpConnectionDescriptor pcConn) : base(devConn, pcConn, HardwareDeviceType.Leviathan) {}

        public LeviathanDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            // Re-reads both endpoints after the base constructor's virtual call has already read
            // them.
            UpdateEditableData();
        }

    }
}
