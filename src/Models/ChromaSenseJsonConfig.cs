/*
 * Object shape of the ChromaSense configuration file: LED and pattern counts, a set of boundary
 * thresholds, and named user colours, each with a low and a high limit.
 */
namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// The ChromaSense configuration file (System.Text.Json, camelCase names).
    /// </summary>
    public class ChromaSenseJsonConfig
    {
        /// <summary>
        /// Both properties start out non-null, so a file that leaves out a section still gives zero
        /// counts and an empty colour list.
        /// </summary>
        public LedsConfiguration LedsConfig { get; set; } = new();
        public List<UserColor> UserColors { get; set; } = [];

        public class LedsConfiguration
        {
            public int NumLeds { get; set; }
            public int NumPatterns { get; set; }
            public double OffBoundary { get; set; }
            public double WhiteBoundary { get; set; }
            public double IntensityBoundary { get; set; }
            public double HighIntensityBoundary { get; set; }
            public double LowIntensityBoundary { get; set; }
        }

        public class UserColor
        {
            public string Name { get; set; } = string.Empty;
            public double LowLimit { get; set; }
            public double HighLimit { get; set; }
        }
    }
}
