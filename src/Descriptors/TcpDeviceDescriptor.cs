/*
 * Base for devices on one TCP connection. Its update overrides only call the base, so the
 * connection string is its whole persisted state.
 */
using GALMEZA.Extensions;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Descriptors
{
    public abstract class TcpDeviceDescriptor : EditableHardwareDescriptorBase<TcpConnectionDescriptor>
    {
        protected TcpDeviceDescriptor(TcpConnectionDescriptor devConn, HardwareDeviceType devType) : base(devType)
        {
            Connection = devConn;
        }

        /// <summary>
        /// Loading constructor; the base constructor already parses ConnectionStr into Connection.
        /// </summary>
        public TcpDeviceDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc) {}

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
        }
    }
}
