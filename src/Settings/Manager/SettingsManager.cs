/*
 * Keeps one lazily created, process-wide list of registered settings managers. Register adds each
 * manager once, under a lock on the list.
 */
using GALMEZA.Settings.Interfaces;

namespace GALMEZA.Settings.Manager
{
    /// <summary>
    /// Process-wide registry of the settings managers.
    /// </summary>
    public class SettingsManager
    {
        private static readonly Lazy<SettingsManager> _instance = new(() => new SettingsManager());
        private readonly List<IRegistrableSettingManager> _managers = [];

        public static SettingsManager Instance => _instance.Value;

        private SettingsManager() { }

        public void Register(IRegistrableSettingManager manager)
        {
            lock (_managers)
            {
                // Contains compares by Equals, so registering the same instance twice keeps a
                // single entry.
                if (!_managers.Contains(manager))
                    _managers.Add(manager);
            }
        }
    }
}
