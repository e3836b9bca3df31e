using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GALMEZA.Hardware.Models
{
    /// <summary>
    /// Lighting configuration of a controller, kept in a descriptor's data under "config".
    /// The settings are kept as the devices file gives them, so they are written back unchanged.
    /// </summary>
    public class ChromaConfigDescriptor
    {
        [JsonExtensionData]
        private Dictionary<string, JToken?> _settings = [];

        /// <summary>
        /// Reads the editable values from the settings; the settings are used as they are.
        /// </summary>
        public void UpdateEditableData()
        {
        }

        /// <summary>
        /// Writes the editable values back into the settings; the settings are kept as they are.
        /// </summary>
        public void UpdateSerializableData()
        {
        }
    }
}
