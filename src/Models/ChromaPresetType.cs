namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// Pre-defined lighting themes.
    /// </summary>
    public enum ChromaPresetType
    {
        Off,
        Idle,
        Busy,
        Pass,
        Fail
    }
}
