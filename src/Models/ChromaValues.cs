namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// One colour sensor's reading or calibration.
    /// </summary>
    public class ChromaValues
    {
        public uint Index { get; set; }
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public int Intensity { get; set; }
    }
}
