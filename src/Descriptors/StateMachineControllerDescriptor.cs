/*
 * Holds a state machine controller's settings (chroma configuration, gamma correction flag and
 * controller model) on top of the base device descriptor, and moves them between typed properties
 * and the descriptor's key-value data. UpdateEditableData loads the properties from the stored
 * data, and UpdateSerializableData writes them back, including the nested chroma configuration.
 * The controller model has its own stored key only when the device type is the generic
 * StateMachineController. Otherwise the device type itself is the model.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Models;
using Newtonsoft.Json.Linq;
using System;

namespace GALMEZA.Hardware.Descriptors
{
    public class StateMachineControllerDescriptor : StateMachineDeviceDescriptor
    {
        // Should not be changed since the json data would change
        private static readonly string _enableGammaCorrectionKey = "enableGammaCorrection";
        /// <summary>
        /// Used when the stored data has no gamma correction entry, so older data loads with gamma
        /// correction off.
        /// </summary>
        private const bool _enableGammaCorrectionDefaultValue = false;
        private static readonly string _chromaConfigKey = "config";
        private const string ControllerModelKey = "controllerModel";

        private HardwareDeviceType _controllerModel;
        public HardwareDeviceType ControllerModel {
            get => _controllerModel;
            set {
                // Only these two models pass. Constructors and UpdateEditableData both go through
                // this setter, so any other value, including a wrong stored model, throws there.
                if (value is not (HardwareDeviceType.Veneno32Pro or HardwareDeviceType.Jupiter))
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Controller model must be Jupiter or Veneno32Pro.");

                SetProperty(ref _controllerModel, value);
            }
        }

        private bool _enableGammaCorrection;
        public bool EnableGammaCorrection {
            get => _enableGammaCorrection;
            set => SetProperty(ref _enableGammaCorrection, value);
        }
        private ChromaConfigDescriptor _chromaConfiguration;
        public ChromaConfigDescriptor ChromaConfiguration {
            get => _chromaConfiguration;
            set => SetProperty(ref _chromaConfiguration, value);
        }

        /// <summary>
        /// For subtypes whose device type already names the model: deviceType becomes
        /// ControllerModel as well, so it must be Jupiter or Veneno32Pro.
        /// </summary>
        protected StateMachineControllerDescriptor(TcpConnectionDescriptor devConn, TcpConnectionDescriptor pcConn, string IOmapPath, ChromaConfigDescriptor chromaConfig, HardwareDeviceType deviceType) : base(devConn, pcConn, IOmapPath, deviceType) {
            ChromaConfiguration = chromaConfig;
            ControllerModel = deviceType;
        }

        /// <summary>
        /// The device type is fixed to the generic StateMachineController, so the model is kept
        /// separately and saved under the controllerModel key.
        /// </summary>
        public StateMachineControllerDescriptor(TcpConnectionDescriptor devConn, TcpConnectionDescriptor pcConn, HardwareDeviceType controllerModel, string IOmapPath, ChromaConfigDescriptor chromaConfig) : base(devConn, pcConn, IOmapPath, HardwareDeviceType.StateMachineController) {
            ControllerModel = controllerModel;
            ChromaConfiguration = chromaConfig;
        }


        /// <summary>
        /// Fills the typed properties straight away from the serialized data passed in.
        /// </summary>
        public StateMachineControllerDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc) {
            UpdateEditableData();
        }
        public override void UpdateEditableData() {
            base.UpdateEditableData();
            ChromaConfiguration = this.GetDataValue<ChromaConfigDescriptor>(_chromaConfigKey);
            // The nested configuration refreshes its own properties, and the null check skips this
            // when no configuration is set.
            ChromaConfiguration?.UpdateEditableData();
            EnableGammaCorrection = this.GetDataValueOrDefault(_enableGammaCorrectionKey, _enableGammaCorrectionDefaultValue);
            ControllerModel = ReadControllerModel();
        }

        /// <summary>
        /// The generic type reads the model from its own key. A descriptor typed Jupiter returns
        /// Jupiter without reading any key.
        /// </summary>
        private HardwareDeviceType ReadControllerModel() {
            if (DeviceType == HardwareDeviceType.StateMachineController)
                return this.GetDataValue<HardwareDeviceType>(ControllerModelKey);

            return DeviceType;
        }

        public override void UpdateSerializableData() {
            base.UpdateSerializableData();
            // The nested configuration flushes its own fields first, so the object stored under
            // the config key carries current values.
            ChromaConfiguration?.UpdateSerializableData();

            this.SetDataValue(_chromaConfigKey, ChromaConfiguration);
            this.SetDataValue(_enableGammaCorrectionKey, EnableGammaCorrection);

            // Mirrors ReadControllerModel: only the generic type stores the model, written as the
            // enum name text.
            if (DeviceType == HardwareDeviceType.StateMachineController)
                this.SetDataValue(ControllerModelKey, ControllerModel.ToString());
        }

    }

}
