/*
 * Describes a Veneno state-machine device with two TCP endpoints and an IO map path, all handled
 * by StateMachineDeviceDescriptor.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class VenenoDescriptor : StateMachineDeviceDescriptor
    {
        public VenenoDescriptor(TcpConnectionDescriptor devConn, TcpConnectionDescriptor pcConn, string IOmapPath) : base(devConn, pcConn, IOmapPath, HardwareDeviceType.Veneno) {}

        public VenenoDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            // Reads the endpoints and IO map path again after the base constructor's virtual call.
            UpdateEditableData();
        }

    }
}
