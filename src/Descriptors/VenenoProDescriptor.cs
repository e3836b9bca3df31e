/*
 * Describes a VenenoPro state-machine device. It has two TCP endpoints and an IO map path from its
 * base, plus a nested ChromaConfigDescriptor under "config" and a gamma-correction flag. On load
 * the base reads endpoints and map path first, then this class reads the configuration and the
 * flag; on save the order is the same.
 */
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Descriptors
{
    public class VenenoProDescriptor : StateMachineDeviceDescriptor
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

        public VenenoProDescriptor(TcpConnectionDescriptor devConn, TcpConnectionDescriptor pcConn, string IOmapPath, ChromaConfigDescriptor chromaConfig) : base(devConn, pcConn, IOmapPath, HardwareDeviceType.VenenoPro)
        {
            ChromaConfiguration = chromaConfig;
        }

        public VenenoProDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
        {
            UpdateEditableData();
        }

        public override void UpdateEditableData()
        {
            base.UpdateEditableData();
            // "config" is required. A JSON object comes back as a JToken and is converted with
            // ToObject; then the nested descriptor fills its own editable fields, and the
            // null-conditional skips that step for a null result.
            ChromaConfiguration = GetDataValue<ChromaConfigDescriptor>(_chromaConfigKey);
            ChromaConfiguration?.UpdateEditableData();
            EnableGammaCorrection = GetDataValueOrDefault(_enableGammaCorrectionKey, _enableGammaCorrectionDefaultValue);
        }

        public override void UpdateSerializableData()
        {
            base.UpdateSerializableData();
            // The nested descriptor serializes itself before being stored, so Data holds its
            // current values. A null configuration is stored as null.
            ChromaConfiguration?.UpdateSerializableData();
            SetDataValue(_chromaConfigKey, ChromaConfiguration);
            SetDataValue(_enableGammaCorrectionKey, EnableGammaCorrection);
        }

    }
}
