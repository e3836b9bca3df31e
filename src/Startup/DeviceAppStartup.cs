/*
 * Starts a device application by running the base startup and then, when the settings ask for it,
 * preparing devices. It makes sure a devices.json file exists in the application data folder and
 * then has DeviceServiceManager load device services from that path. The static helper supplies
 * default settings for the common case.
 */
using GALMEZA.Settings;
using GALMEZA.Settings.Startup;
using GALMEZA.Hardware.Services;
using GALMEZA.Hardware.Interfaces.Startup;
using System.IO;
using System.Runtime.Versioning;

namespace GALMEZA.Hardware.Startup
{
    public static class DeviceAppStartup
    {
        [SupportedOSPlatform("windows")]
        public static void Initialize(DeviceAppStartupSettings? startupSettings = null)
        {
            // With no settings given, every flag takes its constructor default of true, device
            // initialization included.
            new DeviceAppStartup<DeviceAppStartupSettings>(startupSettings ?? new DeviceAppStartupSettings(initializeDevices: true))
                .Initialize();
        }
    }

    public class DeviceAppStartup<TStartupSettings> : AppStartupBase<TStartupSettings> 
        where TStartupSettings : class, IDeviceAppStartupSettings
    {
        /// <summary>
        /// Uses the const declared below. This works because a const is substituted at compile
        /// time, unlike a later static readonly field, which would still be null here.
        /// </summary>
        private readonly static string _devicesAppDataFilepath = Path.Combine(AppDataPath.GetAppDataDir(), _devicesFilename);
        private const string _devicesFilename = "devices.json";

        public DeviceAppStartup(TStartupSettings settings) : base(settings) { }

        [SupportedOSPlatform("windows")]
        public override void Initialize()
        {
            // Base startup runs first, so the devices step comes after whatever AppStartupBase
            // initializes.
            base.Initialize();
            InitializeDevices(Settings);
        }

        [SupportedOSPlatform("windows")]
        private static void InitializeDevices(IDeviceAppStartupSettings devSettings)
        {
            if (devSettings.InitializeDevices)
            {
                // Passes "[]", an empty JSON array, as the default data; the file must be in place
                // before LoadServices reads the same path.
                WriteDefaultDataIfMissing(_devicesAppDataFilepath, _devicesFilename, "[]");
                DeviceServiceManager.Instance.LoadServices(_devicesAppDataFilepath);
            }
        }
    }
}
