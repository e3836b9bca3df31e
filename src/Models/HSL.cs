namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// Hue (degrees), saturation and luminance of a colour.
    /// </summary>
    public class HSL
    {
        public double Hue { get; set; }
        public double Saturation { get; set; }
        public double Luminance { get; set; }
    }
}
