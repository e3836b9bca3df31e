/*
 * Describes a Rigel device on a single TCP connection. Its loading constructor relies on the one
 * read made by the base constructor.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class RigelDescriptor : TcpDeviceDescriptor
    {
        public RigelDescriptor(TcpConnectionDescriptor devConn) : base(devConn, HardwareDeviceType.Rigel) {}

        public RigelDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc) { }
    }
}
