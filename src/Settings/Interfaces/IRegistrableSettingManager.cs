using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Settings.Interfaces
{
    /// <summary>
    /// A manager of settings kept in a file, registered with the SettingsManager.
    /// </summary>
    public interface IRegistrableSettingManager
    {
        void EnableFileMode();
        void DisableFileMode();
        List<IEditableHardwareDescriptor> GetHardwareDescriptors();
        void Reload();
        void SaveAndReload();
    }
}
