/*
 * Base for devices reached over an EthernetIPConnectionDescriptor. Its update overrides only call
 * the base, so the connection string is all it persists.
 */
using GALMEZA.Extensions;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Descriptors
{
    public abstract class EthernetIPDeviceDescriptor : EditableHardwareDescriptorBase<EthernetIPConnectionDescriptor>
    {
        protected EthernetIPDeviceDescriptor(EthernetIPConnectionDescriptor devConn, HardwareDeviceType deviceType) : base(deviceType)
        {
            Connection = devConn;
        }

        /// <summary>
        /// Loading constructor; the base constructor parses ConnectionStr into Connection.
        /// </summary>
        public EthernetIPDeviceDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc) { }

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
