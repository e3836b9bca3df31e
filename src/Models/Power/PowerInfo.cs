namespace GALMEZA.Hardware.Models.Power
{
    /// <summary>
    /// What a power monitor reports for one device.
    /// </summary>
    public class PowerInfo
    {
    }
}
