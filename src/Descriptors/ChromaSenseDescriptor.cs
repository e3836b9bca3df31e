/*
 * Describes a ChromaSense USB device with a scale, an exposure time and a configuration file path.
 * All three are stored in Data under fixed keys beside the connection string, and they are
 * converted by the UpdateEditableData/UpdateSerializableData pair.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.Mathematics;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;


namespace GALMEZA.Hardware.Descriptors
{
    public class ChromaSenseDescriptor : EditableHardwareDescriptorBase<UsbConnectionDescriptor>
    {
        private static readonly string _scaleKey = "scale";
        private static readonly string _exposureKey = "exposure";
        private static readonly string _configPathKey = "configPath";
        private int _scale;
        private double _exposure;
        private string _configPath;

        public int Scale
        {
            get { return _scale; }
            set { SetProperty(ref _scale, value); }
        }

        public double Exposure
        {
            get { return _exposure; }
            set { SetProperty(ref _exposure, value); }
        }

        public string ConfigPath
        {
            get { return _configPath; }
            set { SetProperty(ref _configPath, value); }
        }

        public ChromaSenseDescriptor(UsbConnectionDescriptor connection, int scale, double exposure, string configPath) : base(HardwareDeviceType.ChromaSense)
        {
            Scale = scale;
            Exposure = exposure;
            ConfigPath = configPath;
            // Only the typed Connection is set here; ConnectionStr and the three Data entries stay
            // empty until UpdateSerializableData runs.
            Connection = connection;
        }

        public ChromaSenseDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            
        }

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            // All three reads are strict: a missing key or an unconvertible value throws, so a
            // stored descriptor lacking any of these keys fails to load. Aquarius and Spectrum use
            // OrDefault reads instead.
            Scale = GetDataValue<int>(_scaleKey);
            Exposure = GetDataValue<double>(_exposureKey);
            ConfigPath = GetDataValue<string>(_configPathKey);
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            // Writes each typed value back under the same key that UpdateEditableData reads, so a
            // save followed by a load returns the same values.
            SetDataValue(_scaleKey, Scale);
            SetDataValue(_exposureKey, Exposure);
            SetDataValue(_configPathKey, ConfigPath); 
        }

    }
}
