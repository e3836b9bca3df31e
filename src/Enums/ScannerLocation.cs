namespace GALMEZA.Hardware.Devices
{
    /// <summary>
    /// Where a barcode scanner sits on the station.
    /// </summary>
    public enum ScannerLocation
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
