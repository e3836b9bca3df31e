namespace GALMEZA.CommonModels.Enums
{
    /// <summary>
    /// I/O device of a controller.
    /// </summary>
    public enum IODeviceType
    {
        Terminal,
        LineScanCamera
    }

    /// <summary>
    /// Kind of an I/O line.
    /// </summary>
    public enum IOType
    {
        Unknown,
        Discrete,
        IOMapIO,
        Dc
    }
}
