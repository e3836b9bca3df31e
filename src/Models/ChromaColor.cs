namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// Colour names a colour-sensor reading is classified as.
    /// </summary>
    public enum ChromaColor
    {
        Undefined,
        Off,
        White,
        Red,
        Green,
        Blue,
        Amber
    }
}
