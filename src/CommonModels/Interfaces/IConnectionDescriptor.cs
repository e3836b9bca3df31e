namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// Connection data of a device, written to the devices file as a connection string.
    /// </summary>
    public interface IConnectionDescriptor
    {
        string ToConnectionString();
    }
}
