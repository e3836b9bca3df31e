/*
 * A device service for Rigel controllers. It builds each controller from the IP address and port
 * in its descriptor, connects it only when the descriptor is enabled, and disconnects it when the
 * device is killed. Errors during open and kill are logged instead of thrown.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Descriptors;
using Serilog;

namespace GALMEZA.Hardware.Services.Services
{
    public class RigelService : DeviceService<RigelController, RigelDescriptor>
    {
        public override HardwareDeviceType DeviceType => HardwareDeviceType.Rigel;
        public override event EventHandler OnDeviceConnected;
        public override event EventHandler OnDeviceDisconnected;
        public override event EventHandler OnDeviceOpenError;
        public override event EventHandler OnDeviceCloseError;
        /// <summary>
        /// Disconnect errors are logged and swallowed so that one failing controller does not stop
        /// the kill. The verbose message is written either way.
        /// </summary>
        protected override void KillDevice(RigelController device)
        {
            try
            {
                device.Disconnect();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Rigel device kill error:");
            }
            finally
            {
                Log.Verbose("rigel disconnect done");
            }
        }

        protected override RigelController OpenDevice(RigelDescriptor deviceDescriptor)
        {
            // If the constructor throws, null is returned. If only Connect throws, the controller
            // that was built but not connected is returned.
            RigelController rigel = null;
            try
            {
                var conn = deviceDescriptor.Connection;
                rigel = new RigelController(conn.IPAddress, conn.Port);
                if (deviceDescriptor.Enabled)
                {
                    rigel.Connect(true, 3000);
                    Log.Information("Rigel[{LastIndex}] (Dev:{IPAddress}:{Port})", LastIndex, conn.IPAddress, conn.Port);
                }
            }
            catch (Exception ex)
            {
                // Open failures go to OnDeviceOpenError subscribers as well as to the log.
                OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("Rigel device open error: " + ex.Message, ex));
                Log.Error(ex, "Rigel device open error:");
            }
            return rigel;
        }
    }
}
