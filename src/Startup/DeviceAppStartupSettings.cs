/*
 * Startup settings that add an init-only InitializeDevices flag to the three basic flags. All four
 * default to true, and the basic three are passed to BasicAppStartupSettings.
 */
using GALMEZA.Settings.Startup;
using GALMEZA.Hardware.Interfaces.Startup;

namespace GALMEZA.Hardware.Startup
{
    public class DeviceAppStartupSettings : BasicAppStartupSettings, IDeviceAppStartupSettings
    {
        public bool InitializeDevices { get; init; }

        public DeviceAppStartupSettings(bool takeMutex = true, bool initializeLog = true, bool initializeSettings = true, bool initializeDevices = true) : 
            base(takeMutex, initializeLog, initializeSettings)
        {
            InitializeDevices = initializeDevices;
        }
    }
}
