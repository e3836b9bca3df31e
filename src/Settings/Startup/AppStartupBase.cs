using System.Reflection;
using GALMEZA.Settings.Interfaces.Startup;
using Serilog;

namespace GALMEZA.Settings.Startup
{
    /// <summary>
    /// Start of an application: takes its mutex, starts the log and makes the application-data
    /// folder, each step as the settings ask.
    /// </summary>
    public abstract class AppStartupBase<TSettings> where TSettings : class, IAppStartupSettings
    {
        /// <summary>
        /// Held for the life of the process, so a second start of the application is refused.
        /// </summary>
        private static Mutex? _appMutex;

        public TSettings Settings { get; }

        protected AppStartupBase(TSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public virtual void Initialize()
        {
            if (Settings.TakeMutex)
                TakeMutex();

            if (Settings.InitializeLog)
                InitializeLog();

            if (Settings.InitializeSettings)
                InitializeSettings();
        }

        private static void TakeMutex()
        {
            string appName = Assembly.GetEntryAssembly()?.GetName().Name ?? AppDomain.CurrentDomain.FriendlyName;
            var mutex = new Mutex(true, $"GALMEZA.{appName}", out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                throw new InvalidOperationException($"Application {appName} is already running.");
            }
            _appMutex = mutex;
        }

        private static void InitializeLog()
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console()
                .CreateLogger();
        }

        private static void InitializeSettings()
        {
            Directory.CreateDirectory(AppDataPath.GetAppDataDir());
        }

        /// <summary>
        /// Where path has no file, makes its folder and copies the application's own file of that
        /// name from beside the program if it ships one, else writes defaultText.
        /// </summary>
        protected static void WriteDefaultDataIfMissing(string path, string filename, string defaultText)
        {
            if (File.Exists(path))
                return;

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            string shippedFile = Path.Combine(AppContext.BaseDirectory, filename);
            if (File.Exists(shippedFile))
                File.Copy(shippedFile, path);
            else
                File.WriteAllText(path, defaultText);
        }
    }
}
