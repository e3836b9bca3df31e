// Stand-in for the Spectrum lighting controller (RS232): keeps the device's state in memory (chroma config,
// gamma, the preset applied to each nest); no serial port.
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Devices;

public class SpectrumController : SerialDeviceBase
{
    private readonly Dictionary<int, ChromaPresetType> _lightingPresets = [];

    public override HardwareDeviceType DeviceType => HardwareDeviceType.Spectrum;

    public ChromaConfigDescriptor? ChromaConfig { get; private set; }
    public bool GammaCorrection { get; private set; }

    /// <summary>
    /// The preset applied to each nest; a nest whose layer was deleted has none.
    /// </summary>
    public IReadOnlyDictionary<int, ChromaPresetType> LightingPresets => _lightingPresets;

    public void SetChromaConfig(ChromaConfigDescriptor? chromaConfig)
    {
        ChromaConfig = chromaConfig;
    }

    public void SetGammaCorrectionConfig(bool enabled)
    {
        GammaCorrection = enabled;
    }

    public void DeleteLightingLayer(int nest)
    {
        _lightingPresets.Remove(nest);
    }

    public void ApplyLightingPreset(ChromaPresetType preset, int nest)
    {
        _lightingPresets[nest] = preset;
    }
}
