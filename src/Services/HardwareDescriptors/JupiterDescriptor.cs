/*
 * Holds a Jupiter state-machine device's chroma configuration and gamma-correction flag, and moves
 * them between editable properties and the serialized data store under the "config" and
 * "enableGammaCorrection" keys. UpdateEditableData reads the store into the properties, and
 * UpdateSerializableData writes them back.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Services.HardwareDescriptors
{
    public class JupiterDescriptor : StateMachineDeviceDescriptor
    {
        private static readonly string _enableGammaCorrectionKey = "enableGammaCorrection";
        private static readonly string _chromaConfigKey = "config";

        private const bool _enableGammaCorrectionDefaultValue = false;

        private bool _enableGammaCorrection;
        private ChromaConfigDescriptor _chromaConfiguration;

        public bool EnableGammaCorrection
        {
            get => _enableGammaCorrection;
            set => SetProperty(ref _enableGammaCorrection, value);
        }

        public ChromaConfigDescriptor ChromaConfiguration
        {
            get => _chromaConfiguration;
            set => SetProperty(ref _chromaConfiguration, value);
        }

        public JupiterDescriptor(TcpConnectionDescriptor devConn, TcpConnectionDescriptor pcConn, string IOmapPath, ChromaConfigDescriptor chromaConfig) : base(devConn, pcConn, IOmapPath, HardwareDeviceType.Jupiter)
        {
            ChromaConfiguration = chromaConfig;
        }

        /// <summary>
        /// The properties are filled from the serialized descriptor as soon as the base constructor
        /// has run.
        /// </summary>
        public JupiterDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            UpdateEditableData();
        }

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            ChromaConfiguration = GetDataValue<ChromaConfigDescriptor>(_chromaConfigKey);
            // The nested chroma descriptor refreshes its own editable fields only when a value was
            // read.
            ChromaConfiguration?.UpdateEditableData();
            // The default value false is passed in for the case where no gamma flag is stored.
            EnableGammaCorrection = GetDataValueOrDefault(_enableGammaCorrectionKey, _enableGammaCorrectionDefaultValue);
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            // The nested descriptor serializes its own fields before it is stored under the config
            // key, so the stored object carries its current values.
            ChromaConfiguration?.UpdateSerializableData();
            SetDataValue(_chromaConfigKey, ChromaConfiguration);
            SetDataValue(_enableGammaCorrectionKey, EnableGammaCorrection);
        }
    }
}
