/*
 * Base for devices with two TCP endpoints. The device connection is handled by the generic base,
 * and a PC-side server endpoint is kept in Data as a connection string under "pcConn". Both are
 * restored on load and written back on save.
 */
using System;
using GALMEZA.Extensions;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Descriptors
{
    public abstract class DualTcpDeviceDescriptor : EditableHardwareDescriptorBase<TcpConnectionDescriptor>
    {
        private static readonly string _pcConnectionKey = "pcConn";

        private TcpConnectionDescriptor _pcServerData;

        public TcpConnectionDescriptor PCServerData
        {
            get { return _pcServerData; }
            set { SetProperty(ref _pcServerData, value); }
        }

        public DualTcpDeviceDescriptor(TcpConnectionDescriptor devConn, TcpConnectionDescriptor pcConn, HardwareDeviceType deviceType) : base(deviceType)
        {
            PCServerData = pcConn;
            Connection = devConn;
        }

        public DualTcpDeviceDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc) {}

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            // Throws if the "pcConn" key is missing (from GetDataValue). Returns false when the
            // stored string parses to something other than a TcpConnectionDescriptor, and that
            // case becomes the exception below, which names the device.
            if (!TryGetDataConnection(_pcConnectionKey, out TcpConnectionDescriptor pcConn))
            {
                throw new InvalidOperationException($"Could not get a valid TCP client connection for the device with name \"{Name}\".");
            }
            PCServerData = pcConn;
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            // Stores the endpoint as its connection string, so on load it goes back through the
            // same parser as the main connection.
            SetDataConnection(_pcConnectionKey, PCServerData);
        }
    }
}
