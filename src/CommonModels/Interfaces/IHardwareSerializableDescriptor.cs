namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// A device as the devices file holds it.
    /// </summary>
    public interface IHardwareSerializableDescriptor
    {
        int Id { get; }
        string Name { get; }
        bool Enabled { get; }
        HardwareDeviceType DeviceType { get; }
        string ConnectionStr { get; }
        Dictionary<string, object> Data { get; }
        List<int> NestIndexes { get; }
    }
}
