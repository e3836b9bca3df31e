namespace GALMEZA.Settings.Interfaces.Startup
{
    /// <summary>
    /// The steps an application's start runs.
    /// </summary>
    public interface IAppStartupSettings
    {
        bool TakeMutex { get; init; }
        bool InitializeLog { get; init; }
        bool InitializeSettings { get; init; }
    }
}
