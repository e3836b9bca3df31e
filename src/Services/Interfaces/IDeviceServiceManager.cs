using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Settings.Interfaces;
using System.Collections;

namespace GALMEZA.Hardware.Services.Interfaces
{
    /// <summary>
    /// Provides control to all device services and the associated devices.
    /// </summary>
    public interface IDeviceServiceManager : IRegistrableSettingManager
    {
        /// <summary>
        /// Initializes all device services, open connections and start monitoring all devices.
        /// </summary>
        void StartServices();

        /// <summary>
        /// Kills and finalizes all device services.
        /// </summary>
        void StopServices();

        /// <summary>
        /// Returns the service instance of one specific service if found, or null if otherwise.
        /// </summary>
        /// <typeparam name="T">Type of service service.</typeparam>
        /// <returns></returns>
        T? GetService<T>() where T : class;

        IEnumerable<IDevice> GetDeviceEnumerator();

        IEnumerable<IDeviceService> GetServiceEnumerator();
    }
}
