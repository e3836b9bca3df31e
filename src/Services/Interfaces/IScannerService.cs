using GALMEZA.Hardware.Devices;
using System.Collections;

namespace GALMEZA.Hardware.Services.Interfaces
{
    /// <summary>
    /// Describes scanner service functions and properties.
    /// </summary>
    public interface IScannerService : IDeviceService
    {
        IList<Scanner> Scanners { get; }
        bool GetReadingState();

        /// <summary>
        /// Returns a collection of scanner location used by this service.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ScannerLocation> GetScannerLocations();

        /// <summary>
        /// Detects scanner reading and raises event in case of any read.
        /// </summary>
        /// <returns></returns>
        Task<string> PerformReadAsync(int idx, int timeout, string scannerCmd = "", CancellationToken? cancellationToken = null);

        void ReinitializeDevices();

        bool SetReadingState(bool state);

        void TurnOffScanner(int idx);

        bool IsDeviceOpen(int idx);
    }
}
