// Stand-in for the Spectrum lighting controller (RS232): keeps the device's state in memory (chroma config,
// gamma, the preset applied to each nest); no serial port.
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Devices;

public class SpectrumController : IDevice
{
    private readonly Dictionary<int, ChromaPresetType> _lightingPresets = [];

    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public HardwareDeviceType DeviceType => HardwareDeviceType.Spectrum;

    public string ComPort { get; private set; } = string.Empty;
    public int Baudrate { get; private set; }
    public ChromaConfigDescriptor? ChromaConfig { get; private set; }
    public bool GammaCorrection { get; private set; }

    /// <summary>
    /// The preset applied to each nest; a nest whose layer was deleted has none.
    /// </summary>
    public IReadOnlyDictionary<int, ChromaPresetType> LightingPresets => _lightingPresets;

    public void SetPortProperties(string comPort, int baudrate)
    {
        ComPort = comPort;
        Baudrate = baudrate;
    }

    public void SetChromaConfig(ChromaConfigDescriptor? chromaConfig)
    {
        ChromaConfig = chromaConfig;
    }

    public void SetGammaCorrectionConfig(bool enabled)
    {
        GammaCorrection = enabled;
    }

    public void Connect()
    {
        if (string.IsNullOrWhiteSpace(ComPort))
        {
            throw new InvalidOperationException("Spectrum has no COM port to open.");
        }

        IsConnected = true;
    }

    public void Kill()
    {
        IsConnected = false;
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
