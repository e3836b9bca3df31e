using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Services.Interfaces
{
    /// <summary>
    /// Defines extended device service interface functions and properties.
    /// </summary>
    /// <typeparam name="TDevice">Type of device.</typeparam>
    public interface IDeviceService<TDevice> where TDevice : IDevice
    {
        /// <summary>
        /// Returns the index in the collection of the given device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>The device index.</returns>
        int GetIndexOf(TDevice device);

        /// <summary>
        /// Gets the device with the given nest
        /// </summary>
        /// <param name="nest">Nest of the device to retrieve</param>
        /// <returns>Device with the given nest</returns>
        TDevice? GetDeviceByNest(int nest);
    }
}
