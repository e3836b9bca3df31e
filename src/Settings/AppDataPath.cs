namespace GALMEZA.Settings
{
    public static class AppDataPath
    {
        private const string _appDataFolder = "GALMEZA";

        /// <summary>
        /// The GALMEZA folder in the user's application-data folder.
        /// </summary>
        public static string GetAppDataDir() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), _appDataFolder);
    }
}
