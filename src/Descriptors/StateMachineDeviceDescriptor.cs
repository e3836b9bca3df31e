/*
 * Base for two-endpoint TCP devices that also refer to an IO map file, kept in Data under "ioMap".
 * It chains onto DualTcpDeviceDescriptor, which reads and writes the PC endpoint first.
 */
using GALMEZA.Extensions;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Descriptors
{
    public abstract class StateMachineDeviceDescriptor : DualTcpDeviceDescriptor
    {
        private static readonly string _ioMapPathKey = "ioMap";

        private string _ioMapPath;

        public string IOMapPath
        {
            get { return _ioMapPath; }
            set { SetProperty(ref _ioMapPath, value); }
        }

        public StateMachineDeviceDescriptor(TcpConnectionDescriptor devConn, TcpConnectionDescriptor pcConn, string IOmapPath, HardwareDeviceType deviceType) 
            : base(devConn, pcConn, deviceType)
        {
            IOMapPath = IOmapPath;
        }

        public StateMachineDeviceDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc) { }

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            // Required key: a missing "ioMap" throws during load, after both endpoints have been
            // read.
            IOMapPath = GetDataValue<string>(_ioMapPathKey);
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            // Stored after the PC endpoint, under the same key that UpdateEditableData reads.
            SetDataValue(_ioMapPathKey, IOMapPath);
        }
    }
}
