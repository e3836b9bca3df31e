/*
 * Creates, connects, shuts down and drives state machine controllers from their descriptors.
 * OpenDevice builds a concrete controller, sets its device and PC endpoints, chroma and gamma
 * settings, forwards its connection events, and connects only enabled ones. IO reads and writes,
 * hardware input events and lighting presets are routed by index into DevCollection after
 * validation. Invalid requests return -1 or do nothing rather than throw. The concrete class
 * chooses the Veneno or Jupiter implementation and gives Jupiter its own connect timeout.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.CommonModels.Enums;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Devices.Jupiter;
using GALMEZA.Hardware.Devices.VenenoPro;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Models;
using GALMEZA.Hardware.Models.V32;
using GALMEZA.Hardware.Services.Interfaces;
using Serilog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GALMEZA.Hardware.Services
{
    public class StateMachineControllerService :
        StateMachineControllerService<IStateMachineController, StateMachineControllerDescriptor>
    {
        public override HardwareDeviceType DeviceType => HardwareDeviceType.StateMachineController;

        /// <summary>
        /// The descriptor setter already limits the model to these two, so the default arm covers
        /// only values that bypassed it.
        /// </summary>
        protected override IStateMachineController CreateController(StateMachineControllerDescriptor descriptor) {
            return descriptor.ControllerModel switch {
                HardwareDeviceType.Veneno32Pro => new VenenoProController(),
                HardwareDeviceType.Jupiter => new JupiterController(),
                _ => throw new NotSupportedException($"Unsupported controller model: {descriptor.ControllerModel}.")
            };
        }

        /// <summary>
        /// Jupiter gets 20,000 as its connect timeout argument, and others get -1, the base
        /// default. This overrides the per-controller hook rather than the ConnectionTimeout
        /// property.
        /// </summary>
        protected override int GetConnectionTimeout(IStateMachineController controller) {
            return controller.DeviceType == HardwareDeviceType.Jupiter
                ? 20_000
                : -1;
        }
    }

    public abstract class StateMachineControllerService<TController, TDescriptor> :
        DeviceService<TController, TDescriptor>,
        IStateMachineService,
        IIOControllerService,
        ILightingService
        where TController : class, IStateMachineController
        where TDescriptor : StateMachineControllerDescriptor
    {
        public override event EventHandler? OnDeviceOpenError;
        /// <summary>
        /// Handlers are neither stored nor raised, so subscribing to close errors has no effect.
        /// </summary>
        public override event EventHandler? OnDeviceCloseError {
            add { }
            remove { }
        }
        public override event EventHandler? OnDeviceConnected;
        public override event EventHandler? OnDeviceDisconnected;

        /// <summary>
        /// The first loaded controller, or null when none is loaded.
        /// </summary>
        public IStateMachineDevice? GetStateMachineDevice() => DevCollection.FirstOrDefault();

        protected abstract TController CreateController(TDescriptor descriptor);
        /// <summary>
        /// Subclasses can change the timeout for all controllers here, or per controller through
        /// GetConnectionTimeout.
        /// </summary>
        protected virtual int ConnectionTimeout => -1;
        protected virtual int GetConnectionTimeout(TController controller) => ConnectionTimeout;

        /// <summary>
        /// Setup and connect failures are caught, raised through OnDeviceOpenError and logged, and
        /// the controller is returned anyway, so a failed open still yields a controller object.
        /// </summary>
        protected override TController OpenDevice(TDescriptor devDesc) {
            var controller = CreateController(devDesc);
            // A null descriptor name becomes an empty string.
            controller.Name = devDesc.Name ?? string.Empty;

            try {
                var connData = devDesc.Connection;
                controller.SetClientProperties(connData.IPAddress, connData.Port);

                var pcConn = devDesc.PCServerData;
                controller.SetServerProperties(pcConn.Port, pcConn.IPAddress);

                controller.SetChromaConfig(devDesc.ChromaConfiguration);
                controller.SetGammaCorrectionConfig(devDesc.EnableGammaCorrection);
                // Handlers are attached before Connect, so a connection event raised during
                // Connect is forwarded too.
                controller.OnConnected += OnControllerConnected;
                controller.OnDisconnected += OnControllerDisconnected;

                // A disabled descriptor gets a fully configured controller that is never
                // connected.
                if (devDesc.Enabled) {
                    controller.Connect(true, GetConnectionTimeout(controller));
                    // Input events start off after connecting and are turned on later through
                    // EnableHardwareEventsAsync.
                    controller.SetInputEvents(false);

                    Log.Information("{DeviceType}[{LastIndex}] (Dev:{IPAddress}:{Port}, PC:{IPAddress2}:{Port2}) connected.",
                    DeviceType, LastIndex,
                    connData.IPAddress, connData.Port,
                    pcConn.IPAddress, pcConn.Port);
                }
            }
            catch (Exception ex) {
                OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs($"{DeviceType} open device error", ex, null));
                Log.Error(ex, "{DeviceType} open device error", this.DeviceType);
            }

            return controller;
        }

        protected override void KillDevice(TController controller) {
            try {
                // Sends the kill-all state machine signal with argument 0. A failure is only
                // logged, and the finally block still disconnects.
                controller.SMSignalSend((uint)VenenoProSMSignal.SM_KILL_ALL, 0);
            }
            catch (Exception ex) {
                Log.Error(ex, "{DeviceType} device kill error", this.DeviceType);
            }
            finally {
                controller.Disconnect();
                Log.Verbose("{DeviceType} disconnect done", this.DeviceType);
            }
        }

        private void OnControllerConnected(string ip, int port) {
            OnDeviceConnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port, null));

            Log.Information("{DeviceType} {IP}:{Port} has connected", DeviceType, ip, port);
        }
        private void OnControllerDisconnected(string ip, int port) {
            OnDeviceDisconnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port, null));

            Log.Information("{DeviceType} {IP}:{Port} has disconnected", DeviceType, ip, port);
        }

        /// <summary>
        /// Checks two things: that the index lies within the loaded controllers, and that the
        /// controller's model supports the requested IO type. Each failure is logged and returns
        /// false.
        /// </summary>
        private bool IsValidIODevice(IODeviceType deviceType, int deviceIndex) {
            if (!DeviceValidation.IsValidDeviceIndex(deviceIndex, DevCollection.Count)) {
                Log.Error("Invalid IO device index: {DeviceIndex}. Service {ServiceDeviceType} has {DeviceCount} loaded controllers. Requested IO type: {IODeviceType}",
                    deviceIndex, DeviceType, DevCollection.Count, deviceType);
                return false;
            }

            var controller = DevCollection[deviceIndex];
            if (!DeviceValidation.IsValidIODeviceType(controller.DeviceType, deviceType)) {
                Log.Error("Invalid IO device type: {IODeviceType} for controller {ControllerName} at index {DeviceIndex}. Actual controller model: {ControllerModel}; service: {ServiceDeviceType}",
                    deviceType, controller.Name, deviceIndex, controller.DeviceType, DeviceType);
                return false;
            }

            return true;
        }

        /// <summary>
        /// -1 means the index or IO type was rejected, not a port value.
        /// </summary>
        public int GetInputPort(IODeviceType deviceType, int deviceIndex, int address) {
            if (!IsValidIODevice(deviceType, deviceIndex))
                return -1;

            return DevCollection[deviceIndex].GetInputPort(deviceType, address);
        }

        public int GetOutputLatch(IODeviceType deviceType, int deviceIndex, int address) {
            if (!IsValidIODevice(deviceType, deviceIndex))
                return -1;

            // Reads back the output port through GetOutputPort.
            return DevCollection[deviceIndex].GetOutputPort(deviceType, address);
        }

        public void SetOutputBit(IODeviceType deviceType, int deviceIndex, int address, int outputIndex, bool state, IOType ioType = IOType.IOMapIO) {
            if (!IsValidIODevice(deviceType, deviceIndex))
                return;

            DevCollection[deviceIndex].SetOutputBit(address, deviceType, outputIndex, state);
        }

        public void SetOutputLatch(IODeviceType deviceType, int deviceIndex, int address, int latch, IOType ioType = IOType.IOMapIO) {
            if (!IsValidIODevice(deviceType, deviceIndex))
                return;

            // The cast keeps only the low 8 bits, e.g. a latch of 0x1FF is sent as 0xFF.
            DevCollection[deviceIndex].SetOutputPort(address, deviceType, (byte)latch);
        }

        /// <summary>
        /// Each controller is unsubscribed first so repeated calls never attach the callback twice.
        /// SetInputEvents runs on the thread pool, one controller at a time. The callback is
        /// reattached only when enabling, so disabling leaves it detached everywhere.
        /// </summary>
        public async Task EnableHardwareEventsAsync(bool enabled, HardwareDeviceEvent callback) {
            foreach (var control in DevCollection) {
                control.OnInputChangeEv -= callback;

                await Task.Run(() => {
                    control.SetInputEvents(enabled);
                });

                if (enabled)
                    control.OnInputChangeEv += callback;
            }
        }

        /// <summary>
        /// A single lock shared by all controllers, so no other call can run between one call's
        /// delete and its apply.
        /// </summary>
        private readonly Lock _lightingNestLock = new Lock();
        public void SetLightingTheme(int deviceIdx, ChromaPresetType themeType, int? nest = null) {
            if (!DeviceValidation.IsValidDeviceIndex(deviceIdx, DevCount)) {
                Log.Warning("Attempting to set lighting on a nonexistent {DeviceType} device. passed idx={DeviceIdx}, colSize={DevCount}",
                    DeviceType, deviceIdx, DevCount);
                return;
            }
            // A disconnected controller is skipped without logging.
            if (DevCollection[deviceIdx].IsConnected is false)
                return;

            var dev = DevCollection[deviceIdx];

            // A null nest targets layer 0.
            int nestIndex = nest ?? 0;

            using (_lightingNestLock.EnterScope()) {
                try {
                    // The layer is cleared before the preset is applied. Errors from either step
                    // are logged and not rethrown.
                    dev.DeleteLightingLayer(nestIndex);
                    dev.ApplyLightingPreset(themeType, nestIndex, false);
                }
                catch (Exception ex) {
                    Log.Error(ex, "Could not set the {DeviceType} lighting theme", DeviceType);
                }
            }
        }
    }
}
