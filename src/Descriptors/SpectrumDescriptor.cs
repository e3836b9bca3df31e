/*
 * Describes a Spectrum RS-232 device with a nested ChromaConfigDescriptor under "config" and a
 * gamma-correction flag under "enableGammaCorrection". The nested descriptor has its own
 * editable/serializable conversion, and this class drives it from its own update methods.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Descriptors
{
    public class SpectrumDescriptor : Rs232DeviceDescriptor
    {
        /// <summary>
        /// Returned when the flag is missing or unreadable, so a stored descriptor without it loads
        /// with correction off.
        /// </summary>
        private const bool _enableGammaCorrectionDefaultValue = false;
        private static readonly string _enableGammaCorrectionKey = "enableGammaCorrection";
        private static readonly string _chromaConfigKey = "config";

        private bool _enableGammaCorrection;
        private ChromaConfigDescriptor _chromaConfiguration;

        public bool EnableGammaCorrection
        {
            get { return _enableGammaCorrection; }
            set { SetProperty(ref _enableGammaCorrection, value); }
        }

        public ChromaConfigDescriptor ChromaConfiguration
        {
            get { return _chromaConfiguration; }
            set { SetProperty(ref _chromaConfiguration, value); }
        }

        public SpectrumDescriptor(Rs232ConnectionDescriptor connection, ChromaConfigDescriptor chromaConfig) : base(connection, HardwareDeviceType.Spectrum)
        {
            ChromaConfiguration = chromaConfig;
        }

        public SpectrumDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            
        }

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            // "config" is required. A JSON object stored there comes back as a JToken and is
            // converted with ToObject; the nested descriptor then fills its own editable fields.
            ChromaConfiguration = GetDataValue<ChromaConfigDescriptor>(_chromaConfigKey);
            // The null-conditional skips the nested update when the read yields null instead of
            // dereferencing it.
            ChromaConfiguration?.UpdateEditableData();
            EnableGammaCorrection = GetDataValueOrDefault(_enableGammaCorrectionKey, _enableGammaCorrectionDefaultValue);
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            // The nested descriptor serializes itself first, so the object stored under "config"
            // holds its current values. A null configuration is stored as null.
            ChromaConfiguration?.UpdateSerializableData();
            SetDataValue(_chromaConfigKey, ChromaConfiguration);
            SetDataValue(_enableGammaCorrectionKey, EnableGammaCorrection);
        }

    }
}
