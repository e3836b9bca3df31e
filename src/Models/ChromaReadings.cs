namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// A colour-sensing device's readings: one list per pattern.
    /// </summary>
    public class ChromaReadings
    {
        public List<List<ChromaValues>> Readings { get; set; } = [];
    }
}
