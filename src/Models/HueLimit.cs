namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// The hue arc, in degrees, of a named colour.
    /// </summary>
    public class HueLimit
    {
        public double HighLimit { get; }
        public double LowLimit { get; }
        public string ColorName { get; }

        public HueLimit(double highLimit, double lowLimit, string colorName)
        {
            HighLimit = highLimit;
            LowLimit = lowLimit;
            ColorName = colorName;
        }
    }
}
