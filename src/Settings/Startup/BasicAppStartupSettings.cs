/*
 * Plain settings for AppStartupBase whose three switches (taking the mutex, starting the log and
 * making the application-data folder) are all on unless the constructor is told otherwise.
 */
using GALMEZA.Settings.Interfaces.Startup;

namespace GALMEZA.Settings.Startup
{
    public class BasicAppStartupSettings : IAppStartupSettings
    {
        public bool TakeMutex { get; init; }
        public bool InitializeLog { get; init; }
        public bool InitializeSettings { get; init; }

        public BasicAppStartupSettings(bool takeMutex = true, bool initializeLog = true, bool initializeSettings = true)
        {
            TakeMutex = takeMutex;
            InitializeLog = initializeLog;
            InitializeSettings = initializeSettings;
        }
    }
}
