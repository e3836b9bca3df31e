/*
 * Describes a scanner on RS-232 with a ScannerLocation and a nest index. Both are stored in Data
 * under "location" and "nestIndex" next to the connection string.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Devices;

namespace GALMEZA.Hardware.Descriptors
{
    public class ScannerDescriptor : Rs232DeviceDescriptor
    {
        /// <summary>
        /// Constant keys exist before the base constructor calls the override, while this class's
        /// instance fields are still unset.
        /// </summary>
        private const string _locationKey = "location";
        private const string _nestIndexKey = "nestIndex";

        private ScannerLocation _location;
        private int _nestIndex;


        public ScannerLocation Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        public int NestIndex
        {
            get { return _nestIndex; }
            set { SetProperty(ref _nestIndex, value); }
        }

        public ScannerDescriptor(Rs232ConnectionDescriptor connection, ScannerLocation location, int nestIndex) : base(connection, HardwareDeviceType.Scanner) 
        {
            Location = location;
            NestIndex = nestIndex;
        }

        public ScannerDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            
        }

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            // Both keys are required and throw when missing. An enum stored as text goes through
            // the string branch of GetDataValue; a boxed number goes through the value-type
            // branch.
            Location = GetDataValue<ScannerLocation>(_locationKey);
            NestIndex = GetDataValue<int>(_nestIndexKey);
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            SetDataValue(_locationKey, Location);
            // Values are stored as their typed objects; on reload, GetDataValue converts whatever
            // form the JSON gives back.
            SetDataValue(_nestIndexKey, NestIndex);
        }

    }
}
