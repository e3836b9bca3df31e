// Stand-in for the shared part of the V32 Pro and Jupiter controllers (TCP): keeps I/O, chroma configuration and lighting in memory; no sockets.
using GALMEZA.CommonModels.Enums;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Devices;

public abstract class StateMachineControllerBase : VenenoDeviceBase, IStateMachineController
{
    public ChromaConfigDescriptor? ChromaConfig { get; private set; }
    public bool GammaCorrection { get; private set; }

    /// <summary>The lighting preset applied on each nest.</summary>
    public Dictionary<int, ChromaPresetType> LightingPresets { get; } = [];

    public void SetChromaConfig(ChromaConfigDescriptor? config) => ChromaConfig = config;

    public void SetGammaCorrectionConfig(bool enabled) => GammaCorrection = enabled;

    public int GetOutputPort(IODeviceType deviceType, int address) => ReadOutput(deviceType, address);

    public void SetOutputPort(int address, IODeviceType deviceType, byte value) => WriteOutput(deviceType, address, value);

    public void SetOutputBit(int address, IODeviceType deviceType, int bit, bool state) => WriteOutputBit(deviceType, address, bit, state);

    public void DeleteLightingLayer(int nest) => LightingPresets.Remove(nest);

    public void ApplyLightingPreset(ChromaPresetType preset, int nest, bool persist = false) => LightingPresets[nest] = preset;
}
