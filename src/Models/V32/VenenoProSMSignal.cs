namespace GALMEZA.Hardware.Models.V32
{
    /// <summary>
    /// State-machine signals of the V32 Pro controllers.
    /// </summary>
    public enum VenenoProSMSignal : uint
    {
        SM_KILL_ALL = 0x53
    }
}
