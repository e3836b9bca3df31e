/*
 * Manages Jupiter controllers and exposes them as the state machine, IO and lighting services.
 * OpenDevice sets up each controller in order: client and PC server endpoints, chroma and gamma
 * settings, then the controller's own connect and disconnect callbacks. It connects only enabled
 * controllers and then turns their input events off. The controller callbacks are relayed as this
 * service's OnDeviceConnected and OnDeviceDisconnected events. The IO methods check the device
 * type and index through DeviceValidation before they index DevCollection. Lighting changes run
 * under one lock shared by all controllers. KillDevice sends a kill-all signal and always
 * disconnects afterwards.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Enums;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Devices.Jupiter;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Models;
using GALMEZA.Hardware.Models.V32;
using GALMEZA.Hardware.Services.HardwareDescriptors;
using GALMEZA.Hardware.Services.Interfaces;
using GALMEZA.Mathematics;
using Serilog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GALMEZA.Hardware.Services;

public class JupiterService
    : DeviceService<JupiterController, JupiterDescriptor>, IStateMachineService, IIOControllerService, ILightingService
{
    public override event EventHandler? OnDeviceOpenError;
    /// <summary>
    /// The empty accessors discard handlers, so close errors are never reported through this event.
    /// </summary>
    public override event EventHandler? OnDeviceCloseError { add { } remove { } }
    public override event EventHandler? OnDeviceConnected;
    public override event EventHandler? OnDeviceDisconnected;

    public override HardwareDeviceType DeviceType => HardwareDeviceType.Jupiter;

    /// <summary>
    /// One lock serializes the delete-then-apply sequence in SetLightingTheme across all callers
    /// and all controllers. A second caller therefore cannot interleave its own layer changes
    /// between those two steps.
    /// </summary>
    private readonly Lock _lightingNestLock = new();

    public JupiterService() { }

    /// <summary>
    /// Only the first controller serves as the state machine device; the result is null when none
    /// is open.
    /// </summary>
    public IStateMachineDevice? GetStateMachineDevice() => DevCollection.FirstOrDefault();

    protected override JupiterController? OpenDevice(JupiterDescriptor devDesc)
    {
        var newDev = new JupiterController() { Name = devDesc.Name ?? string.Empty };

        try
        {
            // properties for connection
            var conn = devDesc.Connection;
            newDev.SetClientProperties(conn.IPAddress, conn.Port);
            var serverData = devDesc.PCServerData;
            newDev.SetServerProperties(serverData.Port, serverData.IPAddress);

            newDev.SetChromaConfig(devDesc.ChromaConfiguration);
            newDev.SetGammaCorrectionConfig(devDesc.EnableGammaCorrection);

            // The handlers are attached before Connect, so a connection reported during Connect
            // still reaches the service events.
            newDev.OnV32Connected += OnJupiterConnected;
            newDev.OnV32Disconnected += OnJupiterDisconnected;

            if (devDesc.Enabled)
            {
                newDev.Connect(true);
                // Input events start disabled; EnableHardwareEventsAsync is the path that turns
                // them on and attaches the callback.
                newDev.SetInputEvents(false);
                Log.Information("Jupiter[{LastIndex}] (Dev:{IPAddress}:{Port}, PC:{IPAddress2}:{Port2}) connected.",
                    LastIndex, conn.IPAddress, conn.Port, serverData.IPAddress, serverData.Port);
            }
        }
        catch (Exception e)
        {
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("Jupiter open device error", e));
            Log.Error(e, "Jupiter open device error");
        }

        // This path always returns an instance, even after an open error, so the collection gets
        // an entry whether or not the connect succeeded.
        return newDev;
    }

    protected override void KillDevice(JupiterController jupiter)
    {
        try
        {
            jupiter.SMSignalSend((uint)VenenoProSMSignal.SM_KILL_ALL, 0);
        }
        catch (Exception e)
        {
            Log.Error(e, "Jupiter device kill error:");
        }
        finally
        {
            // Disconnect sits in finally, so it runs even when sending the kill signal throws.
            jupiter.Disconnect();
            Log.Verbose("Jupiter disconnect done");
        }
    }

    private void OnJupiterConnected(string ip, int port)
    {
        OnDeviceConnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port));
        Log.Information("Jupiter {IP}:{Port} has connected", ip, port);
    }

    private void OnJupiterDisconnected(string ip, int port)
    {
        OnDeviceDisconnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port));
        Log.Information("Jupiter {IP}:{Port} has disconnected", ip, port);
    }

    public int GetInputPort(IODeviceType deviceType, int deviceIndex, int address)
    {
        // An invalid device type or index yields -1 instead of throwing. Callers must treat -1 as
        // "no reading".
        if (!DeviceValidation.IsValidIODevice(DeviceType, deviceType, deviceIndex, DevCollection.Count))
        {
            return -1;
        }

        return DevCollection[deviceIndex].GetInputPort(deviceType, address);
    }

    public int GetOutputLatch(IODeviceType deviceType, int deviceIndex, int address)
    {

        if (!DeviceValidation.IsValidIODevice(DeviceType, deviceType, deviceIndex, DevCollection.Count))
        {
            return -1;
        }

        // The latch value is read back from the controller's output port for the given address.
        return DevCollection[deviceIndex].GetOutputPort(deviceType, address);
    }

    public void SetOutputBit(IODeviceType deviceType, int deviceIndex, int address, int outputIndex, bool state, IOType ioType = IOType.Discrete)
    {
        // An invalid device is only logged, and the output is left unchanged.
        if (!DeviceValidation.IsValidIODevice(DeviceType, deviceType, deviceIndex, DevCollection.Count))
        {
            Log.Error("Invalid IO device type or index: {DeviceType}, {DeviceIndex}", deviceType, deviceIndex);
            return;
        }

        DevCollection[deviceIndex].SetOutputBit(address, deviceType, outputIndex, state);
    }

    public void SetOutputLatch(IODeviceType deviceType, int deviceIndex, int address, int latch, IOType ioType = IOType.Discrete)
    {
        if (!DeviceValidation.IsValidIODevice(DeviceType, deviceType, deviceIndex, DevCollection.Count))
        {
            Log.Error("Invalid IO device type or index: {DeviceType}, {DeviceIndex}", deviceType, deviceIndex);
            return;
        }

        // The cast keeps only the low 8 bits of latch; for example, 0x1FF is sent as 0xFF.
        DevCollection[deviceIndex].SetOutputPort(address, deviceType, (byte)latch);
    }

    public async Task EnableHardwareEventsAsync(bool enabled, HardwareDeviceEvent callback)
    {
        foreach (var control in DevCollection)
        {
            // The callback is removed first so repeated calls never subscribe it twice. It is
            // re-added only when enabling, so a disable call leaves it detached.
            control.OnInputChangeEv -= callback;
            // SetInputEvents runs on the thread pool, but each controller is awaited before the
            // next one starts.
            await Task.Run(() => control.SetInputEvents(enabled));
            if (enabled) control.OnInputChangeEv += callback;
        }
    }

    public void SetLightingTheme(int deviceIdx, ChromaPresetType themeType, int? nest = null)
    {
        // check indexes
        if (deviceIdx >= DevCount)
        {
            Log.Warning("Attempting to set data on a nonexistent spectrum device. passed idx={DeviceIdx}, colSize={DevCount}",
                 deviceIdx, DevCount);
            return;
        }

        // A disconnected controller is skipped silently, without logging.
        if (!DevCollection[deviceIdx].IsConnected)
            return;

        var dev = DevCollection[deviceIdx];
        // A null nest selects layer 0.
        int nestIndex = nest.GetValueOrDefault();

        using (_lightingNestLock.EnterScope())
        {
            try
            {
                // The existing layer for this nest is removed before the preset is applied.
                dev.DeleteLightingLayer(nestIndex);

                dev.ApplyLightingPreset(themeType, nestIndex, false);
            }
            catch (Exception e)
            {
                // A failure in either step is logged and not rethrown. If the delete succeeded and
                // the apply failed, the layer may be left removed.
                Log.Error(e, "Something broke while setting the spectrum theme");
            }
        }
    }
}
