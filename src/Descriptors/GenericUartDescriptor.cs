/*
 * Describes a generic UART device on RS-232 that needs a Delimiter string. The delimiter is kept
 * in Data under "delimiter" next to the connection string.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class GenericUartDescriptor : Rs232DeviceDescriptor
    {
        private static readonly string _delimiterKey = "delimiter";

        private string _delimiter;


        public string Delimiter
        {
            get { return _delimiter; }
            set { SetProperty(ref _delimiter, value); }
        }

        public GenericUartDescriptor(Rs232ConnectionDescriptor connection, string delimiter) : base(connection, HardwareDeviceType.GenericUart) 
        {
            Delimiter = delimiter;
        }

        public GenericUartDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            
        }

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            // Required key: GetDataValue throws when "delimiter" is missing, and a stored string
            // goes through Parse<string>.
            Delimiter = GetDataValue<string>(_delimiterKey);
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            // Writes the delimiter under the same key it is read from, so it survives a save and
            // reload.
            SetDataValue(_delimiterKey, Delimiter);
        }

    }
}
