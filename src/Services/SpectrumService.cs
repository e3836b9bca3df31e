/*
 * Opens, closes and drives Spectrum lighting controllers on top of the generic DeviceService base.
 * OpenDevice turns a descriptor into a configured controller, connecting it and raising
 * OnDeviceConnected only when the descriptor is enabled; failures go to OnDeviceOpenError and the
 * log instead of being thrown. SetLightingTheme later picks a controller by index from the base's
 * device collection and replaces one nest's lighting with a preset.
 */
using GALMEZA.CommonModels;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Models;
using GALMEZA.Hardware.Services.Interfaces;
using Serilog;

namespace GALMEZA.Hardware.Services
{
    public class SpectrumService : DeviceService<SpectrumController, SpectrumDescriptor>, ILightingService
    {
        public override HardwareDeviceType DeviceType => HardwareDeviceType.Spectrum;

        public override event EventHandler? OnDeviceConnected;
        /// <summary>
        /// Add and remove store nothing, so handlers subscribed to this event or to
        /// OnDeviceCloseError are never called by this class.
        /// </summary>
        public override event EventHandler? OnDeviceDisconnected
        {
            add { }
            remove { }
        }
        public override event EventHandler? OnDeviceOpenError;
        public override event EventHandler? OnDeviceCloseError
        {
            add { }
            remove { }
        }

        /// <summary>
        /// There is one lock for the whole service, so theme changes on different devices are
        /// serialized too, not just those on one device.
        /// </summary>
        private readonly object _lightingNestLock = new();

        public SpectrumService() { }

        protected override SpectrumController OpenDevice(SpectrumDescriptor devDesc)
        {
            var device = new SpectrumController();
            try
            {
                device.Name = devDesc.Name ?? string.Empty;

                var conn = devDesc.Connection;
                device.SetPortProperties(conn.COMPort, conn.Baudrate);

                device.SetChromaConfig(devDesc.ChromaConfiguration);
                device.SetGammaCorrectionConfig(devDesc.EnableGammaCorrection);

                // A disabled descriptor still gives a configured but unconnected controller, which
                // SetLightingTheme then skips.
                if (devDesc.Enabled)
                {
                    device.Connect();
                    OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(device));
                    Log.Information("Spectrum[{LastIndex}] (Port: {Port}, Baudrate: {Baudrate}) connected.", LastIndex, device.ComPort, device.Baudrate);
                }
                return device;
            }
            catch (Exception ex)
            {
                OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs($"Spectrum Open device error: {ex.Message}", ex));
                Log.Error(ex, "Spectrum Open device error: {Message}", ex.Message);
                // The error is not rethrown: the caller receives the controller as far as it got
                // configured.
                return device;
            }
        }

        protected override void KillDevice(SpectrumController spectrum)
        {
            try
            {
                spectrum.Kill();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not close spectrum in port {Port}", spectrum.ComPort);
            }
        }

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

            var dev = DevCollection![deviceIdx];
            if (!dev.IsConnected)
                return;

            // A null nest means nest 0.
            var nestIndex = nest ?? 0;

            lock (_lightingNestLock)
            {
                try
                {
                    // Deleting the nest's layer before applying the preset makes this a replace,
                    // and inside the lock no other theme call can run between the two steps.
                    dev.DeleteLightingLayer(nestIndex);
                    dev.ApplyLightingPreset(themeType, nestIndex);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Something broke while setting the spectrum theme");
                }
            }
        }
    }
}
