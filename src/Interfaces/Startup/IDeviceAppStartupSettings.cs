using GALMEZA.Settings.Interfaces;
using GALMEZA.Settings.Interfaces.Startup;

namespace GALMEZA.Hardware.Interfaces.Startup
{
    public interface IDeviceAppStartupSettings : IAppStartupSettings
    {
        /// <summary>
        /// Flag that indicate if the device service manager should parse descriptors and initialize the services
        /// </summary>
        bool InitializeDevices { get; init; }
    }
}
