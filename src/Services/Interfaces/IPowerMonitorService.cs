/*
 * A device service that reports power readings and connection state for each device index.
 */
using GALMEZA.Hardware.Models.Power;

namespace GALMEZA.Hardware.Services.Interfaces
{
    public interface IPowerMonitorService : IDeviceService
    {
        PowerInfo GetPowerInfo(int deviceIdx);

        bool HasConnectedDevice(int devIdx);
    }
}
