using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Enums;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Devices.VenenoPro;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Models;
using GALMEZA.Hardware.Models.V32;
using GALMEZA.Hardware.Services.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using static GALMEZA.Hardware.Devices.VenenoDeviceBase;

namespace GALMEZA.Hardware.Services
{
    /// <summary>
    /// Service for the V32 Pro
    /// </summary>
    public class VenenoProService : DeviceService<VenenoProController, VenenoProDescriptor>, IStateMachineService, IIOControllerService, ILightingService
    {
        #region  Overrides

        /// <summary>
        /// Hardware device type
        /// </summary>
        public override HardwareDeviceType DeviceType => HardwareDeviceType.VenenoPro;

        /// <summary>
        /// Invoked when device open fails
        /// </summary>
        public override event EventHandler OnDeviceOpenError;

        public override event EventHandler OnDeviceCloseError
        {
            add { }
            remove { }
        }

        public override event EventHandler OnDeviceConnected;

        public override event EventHandler OnDeviceDisconnected;

        #endregion

        #region Member Variables

        private readonly object _lightingNestLock = new();
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public VenenoProService() : base()
        {
        }

        #endregion

        #region IStateMachineService Implementation

        /// <summary>
        /// Get actual state machine pointer
        /// </summary>
        public IStateMachineDevice GetStateMachineDevice()
        {
            return DevCollection.FirstOrDefault();
        }

        #endregion

        #region Open/Close Device Override

        /// <summary>
        /// Open device.
        /// </summary>
        /// <param name="devDesc">Device parameters.</param>
        /// <returns>
        /// The created device controller.
        /// </returns>
        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        protected override VenenoProController OpenDevice(VenenoProDescriptor devDesc)
        {
            var dev = new VenenoProController { Name = devDesc.Name ?? string.Empty };

            try
            {
                var ethConn = devDesc.Connection;
                dev.SetClientProperties(ethConn.IPAddress, ethConn.Port);

                var pcServerData = devDesc.PCServerData;
                dev.SetServerProperties(pcServerData.Port, pcServerData.IPAddress);

                dev.SetChromaConfig(devDesc.ChromaConfiguration);
                dev.SetGammaCorrectionConfig(devDesc.EnableGammaCorrection);

                dev.OnV32Connected += OnV32Connected;
                dev.OnV32Disconnected += OnV32Disconnected;


                if (devDesc.Enabled)
                {
                    dev.Connect(true);
                    dev.SetInputEvents(false);
                    Log.Information("V32 Pro[{LastIndex}] (Dev:{IPAddress}:{Port}, PC:{IPAddress2}:{Port2}) connected.", LastIndex, ethConn.IPAddress, ethConn.Port, pcServerData.IPAddress, pcServerData.Port);
                }
            }
            catch (Exception ex)
            {
                OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("V32 Pro open device error", ex));

                Log.Error(ex, "V32 Pro open device error");
            }


            return dev;
        }


        /// <summary>
        /// Close device.
        /// </summary>
        /// <param name="v32Pro">Device pointer.</param>
        protected override void KillDevice(VenenoProController v32Pro)
        {

            try
            {
                v32Pro.SMSignalSend((uint)VenenoProSMSignal.SM_KILL_ALL, 0);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Veneno Pro device kill error:");
            }
            finally
            {
                v32Pro.Disconnect();
                Log.Verbose("Veneno Pro disconnect done");
            }
        }

        #endregion

        #region Socket stuff

        /// <summary>
        /// When the device connects
        /// </summary>
        /// <param name="ip">The IP of the device</param>
        /// <param name="port">That port used for the connection</param>
        private void OnV32Connected(string ip, int port)
        {
            OnDeviceConnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port));
            Log.Information("V32 {IP}:{Port} has connected", ip, port);
        }

        private void OnV32Disconnected(string ip, int port)
        {
            OnDeviceDisconnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port));
            Log.Information("V32 {IP}:{Port} has disconnected", ip, port);
        }

        #endregion
        #region Digital/Analog IO Service Interface Functions
        /// <summary>
        /// Get specific I/O port from V32 Terminal or V32 LineScanCamera
        /// </summary>
        public int GetInputPort(IODeviceType deviceType, int deviceIndex, int address)
        {
            if (!DeviceValidation.IsValidIODevice(DeviceType, deviceType, deviceIndex, DevCollection.Count))
            {
                return -1;
            }

            return DevCollection[deviceIndex].GetInputPort(deviceType, address);

        }

        /// <summary>
        /// Gets the state of the output port from V32 Terminal or V32 LineScanCamera
        /// </summary>
        /// <param name="deviceType">Veneno Terminal or Veneno Camera</param>
        /// <param name="deviceIndex">Index of the terminal or camera</param>
        /// <param name="address">Port index/address</param>
        /// <returns>Port latch value</returns>
        public int GetOutputLatch(IODeviceType deviceType, int deviceIndex, int address)
        {
            if (!DeviceValidation.IsValidIODevice(DeviceType, deviceType, deviceIndex, DevCollection.Count))
            {
                return -1;
            }

            return DevCollection[deviceIndex].GetOutputPort(deviceType, address);

        }

        public void SetOutputBit(IODeviceType deviceType, int deviceIndex, int address, int outputIndex, bool state, IOType ioType = IOType.Unknown)
        {

            if (!DeviceValidation.IsValidIODevice(DeviceType, deviceType, deviceIndex, DevCollection.Count))
            {
                Log.Error("Invalid IO device type or index: {DeviceType}, {DeviceIndex}", deviceType, deviceIndex);
                return;
            }


            DevCollection[deviceIndex].SetOutputBit(address, deviceType, outputIndex, state);
        }

        /// <summary>
        /// Sets the state of the output port to V32 Terminal or V32 LineScanCamera
        /// </summary>
        /// <param name="deviceType">Veneno Terminal or Veneno Camera</param>
        /// <param name="deviceIndex">Index of the terminal or camera</param>
        /// <param name="address">Port index/address</param>
        /// <param name="latch">Port latch value</param>
        public void SetOutputLatch(IODeviceType deviceType, int deviceIndex, int address, int latch, IOType ioType = IOType.Unknown)
        {
            if (!DeviceValidation.IsValidIODevice(DeviceType, deviceType, deviceIndex, DevCollection.Count))
            {
                Log.Error("Invalid IO device type or index: {DeviceType}, {DeviceIndex}", deviceType, deviceIndex);
                return;
            }

            DevCollection[deviceIndex].SetOutputPort(address, deviceType, (byte)latch);
        }
        #endregion

        #region ILineScanControllerService

        /// <summary>
        /// Enables/disables hardware events
        /// </summary>
        /// <param name="enabled">True when enabling and false when disabling</param>
        /// <param name="callback">The method to be called if an input event occurs</param>
        public async Task EnableHardwareEventsAsync(bool enabled, HardwareDeviceEvent callback)
        {

            foreach (var control in DevCollection)
            {
                control.OnInputChangeEv -= callback;

                await Task.Run(() =>
                {
                    control.SetInputEvents(enabled);
                });

                if (enabled)
                {
                    control.OnInputChangeEv += callback;
                }
            }

        }
        #endregion
        #region Lighting Service


        /// <summary>
        /// Applies a pre-defined lighting scheme.
        /// </summary>
        /// <param name="deviceIdx">Device index</param>
        /// <param name="themeType">Scheme to apply</param>
        public void SetLightingTheme(int deviceIdx, ChromaPresetType themeType, int? nest = null)
        {

            if (deviceIdx >= DevCount)
            {
                Log.Warning("Attempting to set data on a nonexistent spectrum device. passed idx={DeviceIdx}, colSize={DevCount}", deviceIdx, DevCount);
                return;
            }

            if (!DevCollection[deviceIdx].IsConnected)
                return;

            var dev = DevCollection[deviceIdx];
            var nestIndex = nest ?? 0;


            lock (_lightingNestLock)
            {
                try
                {
                    dev.DeleteLightingLayer(nestIndex);
                    dev.ApplyLightingPreset(themeType, nestIndex);

                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Something broke while setting the spectrum theme");
                }
            }
        }

        #endregion
    }
}
