/*
 * A device service for serial vision lamp controllers on Windows. Each controller gets its name,
 * COM port and baud rate from its descriptor, is connected only when the descriptor is enabled,
 * and is closed through Kill. The service raises only the connected and open-error events.
 */
using GALMEZA.CommonModels;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Services.Services;
using Serilog;

namespace GALMEZA.Hardware.Services
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class VisionLampService : DeviceService<VisionLampController, VisionLampDescriptor>
    {
        public override HardwareDeviceType DeviceType => HardwareDeviceType.VisionLamp;

        public override event EventHandler? OnDeviceConnected;
        /// <summary>
        /// The add and remove accessors are empty, so handlers are dropped and this event cannot be
        /// raised.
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

        public VisionLampService() { }

        protected override VisionLampController OpenDevice(VisionLampDescriptor devDesc)
        {
            // The controller is created before the try so that the catch can also return it.
            // OpenDevice therefore returns a controller even when setup or connecting fails.
            var device = new VisionLampController();
            try
            {
                // A null descriptor name becomes an empty string.
                device.Name = devDesc.Name ?? string.Empty;

                var conn = devDesc.Connection;
                device.SetPortProperties(conn.COMPort, conn.Baudrate);
                if (devDesc.Enabled)
                {
                    device.Connect();
                    // OnDeviceConnected is raised only after Connect returns without throwing.
                    OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(device));
                    Log.Information("Vision lamp[{LastIndex}] (Port: {Port}, Baudrate: {Baudrate} connected.", LastIndex, device.ComPort, device.Baudrate);
                }
                return device;
            }
            catch (Exception ex)
            {
                OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs($"Vision lamp Open device error: {ex.Message}", ex));
                Log.Error(ex, "Vision lamp Open device error: {Message}", ex.Message);
                return device;
            }
        }

        protected override void KillDevice(VisionLampController vLamp)
        {
            try
            {
                vLamp.Kill();
            }
            catch (Exception ex)
            {
                // Kill failures are logged with the port and not rethrown.
                Log.Error(ex, "Could not close vision lamp in port {Port}", vLamp.ComPort);
            }
        }       
    }
}
