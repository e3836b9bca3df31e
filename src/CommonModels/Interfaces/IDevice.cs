namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// A device opened by a device service.
    /// </summary>
    public interface IDevice
    {
        string Name { get; set; }
        List<int> NestIndexes { get; set; }
        bool IsConnected { get; }
        HardwareDeviceType DeviceType { get; }
    }
}
