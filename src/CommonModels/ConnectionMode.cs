namespace GALMEZA.CommonModels
{
    /// <summary>
    /// How a USB device is found: by its address or by its serial number.
    /// </summary>
    public enum ConnectionMode
    {
        UsbAddress,
        UsbSN
    }
}
