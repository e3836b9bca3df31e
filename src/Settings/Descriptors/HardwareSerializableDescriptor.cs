/*
 * Holds one device entry in the shape Newtonsoft.Json reads and writes, with DeviceType stored
 * under the JSON name "type". The copy constructor builds such an entry from any
 * IHardwareSerializableDescriptor.
 */
using GALMEZA.CommonModels.Interfaces;
using Newtonsoft.Json;

namespace GALMEZA.Settings.Descriptors
{
    /// <summary>
    /// A device as it is read from and written to the devices file.
    /// </summary>
    public class HardwareSerializableDescriptor : IHardwareSerializableDescriptor
    {
        public int Id { get; set; }

        [JsonProperty("type")]
        public HardwareDeviceType DeviceType { get; set; }

        public string Name { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public string ConnectionStr { get; set; } = string.Empty;
        public Dictionary<string, object> Data { get; set; }
        public List<int> NestIndexes { get; set; }

        public HardwareSerializableDescriptor() { }

        public HardwareSerializableDescriptor(IHardwareSerializableDescriptor descriptor)
        {
            Id = descriptor.Id;
            DeviceType = descriptor.DeviceType;
            Name = descriptor.Name;
            Enabled = descriptor.Enabled;
            ConnectionStr = descriptor.ConnectionStr;
            // Data and NestIndexes are assigned by reference, so the copy shares the source's
            // dictionary and list, and changing one changes the other.
            Data = descriptor.Data;
            NestIndexes = descriptor.NestIndexes;
        }
    }
}
