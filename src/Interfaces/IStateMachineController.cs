/*
 * Declares what a state-machine controller offers its service: endpoint and configuration setters,
 * connect and disconnect, port-level I/O chosen by I/O device type and address, and lighting
 * presets per nest. Connection changes arrive as IP/port events, and input changes arrive through
 * a HardwareDeviceEvent.
 */
using GALMEZA.CommonModels.Enums;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Interfaces
{
    /// <summary>
    /// A state-machine controller with I/O and lighting, reached over TCP (device and PC endpoints).
    /// </summary>
    public interface IStateMachineController : IStateMachineDevice
    {
        event Action<string, int>? OnConnected;
        event Action<string, int>? OnDisconnected;
        event HardwareDeviceEvent? OnInputChangeEv;

        void SetClientProperties(string ip, int port);
        void SetServerProperties(int port, string ip);
        void SetChromaConfig(ChromaConfigDescriptor? config);
        void SetGammaCorrectionConfig(bool enabled);

        void Connect(bool requestTtlStatus, int timeout);
        void Disconnect();
        void SetInputEvents(bool enabled);

        int GetInputPort(IODeviceType deviceType, int address);
        int GetOutputPort(IODeviceType deviceType, int address);
        /// <summary>
        /// The argument order differs from the getters: here the address comes before the device
        /// type.
        /// </summary>
        void SetOutputBit(int address, IODeviceType deviceType, int bit, bool state);
        void SetOutputPort(int address, IODeviceType deviceType, byte value);

        void DeleteLightingLayer(int nest);
        void ApplyLightingPreset(ChromaPresetType preset, int nest, bool persist);
    }
}
