/*
 * Drives a set of V32 controllers over TCP. OpenDevice builds and configures one controller per
 * descriptor, connects it when it is enabled, and routes its connect and disconnect callbacks into
 * this service's events. KillDevice sends a final state-machine signal and then disconnects. The
 * I/O methods pick a controller by its position in DevCollection and forward reads and writes to
 * it, while the state-machine methods always address the first controller. Input-change
 * notifications stay off after opening until EnableHardwareEventsAsync turns them on and attaches
 * a caller's handler.
 */
using GALMEZA.CommonModels;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Services.Interfaces;
using GALMEZA.Hardware.Devices;
using GALMEZA.CommonModels.Enums;
using GALMEZA.Extensions;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Models;
using Serilog;
using GALMEZA.CommonModels.Connection;
using System.Runtime.Versioning;

namespace GALMEZA.Hardware.Services;

/// <summary>
/// Provide communication with V32 devices.
/// </summary>
public class VenenoService : DeviceService<VenenoController, VenenoDescriptor>, IStateMachineService, IIOControllerService
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.Veneno;

    #region Events
    public override event EventHandler OnDeviceOpenError;
    public override event EventHandler OnDeviceCloseError { add { } remove { } }
    public override event EventHandler OnDeviceConnected;
    public override event EventHandler OnDeviceDisconnected;
    #endregion

    /// <summary>
    /// Returns null when DevCollection is empty, since FirstOrDefault gives the default value then.
    /// </summary>
    public IStateMachineDevice GetStateMachineDevice()
    {
       return DevCollection.FirstOrDefault();
    }

    /// <summary>
    /// Needs at least one opened controller, and only the first one receives the signal, unlike the
    /// I/O methods, which take an index.
    /// </summary>
    public void FreezeSM()
    {
        DevCollection[0].SMSignalSend(81, 0);
    }

    /// <summary>
    /// Follows the same first-controller rule as FreezeSM, with a different signal code.
    /// </summary>
    public void RestoreSM()
    {
        DevCollection[0].SMSignalSend(82, 0);
    }


    /// <summary>
    /// Open the device 
    /// </summary>
    /// <param name="devDesc">Device descriptor</param>
    /// <returns>V32 device</returns>
    [SupportedOSPlatform("windows")]
    protected override VenenoController OpenDevice(VenenoDescriptor devDesc)
    {
        // The controller is created before the try block, so a configured but unconnected instance
        // is still returned when setup or connecting throws.
        VenenoController v32 = new()
        {
            Name = devDesc.Name ?? string.Empty

        };
        try
        {
            TcpConnectionDescriptor Conn = devDesc.Connection;

            v32.SetClientProperties(Conn.IPAddress, Conn.Port);
            TcpConnectionDescriptor PCServerData = devDesc.PCServerData;
            v32.SetServerProperties(PCServerData.Port, PCServerData.IPAddress);

            // Handlers are attached for every descriptor, enabled or not, so connect and
            // disconnect reports reach OnDeviceConnected and OnDeviceDisconnected.
            v32.OnV32Connected += OnV32Connected;
            v32.OnV32Disconnected += OnV32Disconnected;

            if (devDesc.Enabled)
            {
                v32.Connect(requestTtlStatus: true);
                // Input-change events are switched off right after connecting, and
                // EnableHardwareEventsAsync is what turns them back on.
                v32.SetInputEvents(false);

                Log.Information("V32[{LastIndex}] (Dev:{IPAddress}:{Port}, PC:{IPAddress2}:{Port2}) connected.", [
                    LastIndex, Conn.IPAddress, Conn.Port, PCServerData.IPAddress, PCServerData.Port]);
            }
        }
        catch (Exception ex)
        {
            // Failures are reported through OnDeviceOpenError and logged rather than rethrown, so
            // the caller always gets a controller back.
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("V32 Open device error", ex));

            Log.Error(ex, "V32 Open device error");
        }

        return v32;
    }

    protected override void KillDevice(VenenoController v32)
    {
        try
        {
            // A failure to send this signal is only logged, and the finally block still
            // disconnects the controller.
            v32.SMSignalSend(83, 0);
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Veneno KillDevices error:");
        }
        finally
        {
            v32.Disconnect();
            Log.Verbose("Veneno disconnect done");
        }
    }


    void OnV32Connected(string ip, int port)
    {
        OnDeviceConnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port));
        Log.Information("V32 {IP}:{Port} has connected", ip, port);
    }
    void OnV32Disconnected(string ip, int port)
    {
        OnDeviceDisconnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port));
        Log.Information("V32 {IP}:{Port} has disconnected", ip, port);
    }

    public int GetInputPort(IODeviceType deviceType, int deviceIndex, int address)
    {
        // An index equal to or beyond the number of opened controllers, for example 2 with two
        // controllers, yields -1 instead of an exception.
        if (deviceIndex >= DevCollection.Count)
        {
            return -1;
        }
        return DevCollection[deviceIndex].GetInputPort(deviceType, address);
    }

    public int GetOutputLatch(IODeviceType deviceType, int deviceIndex, int address)
    {
        if (deviceIndex >= DevCollection.Count)
        {
            return -1;
        }
        return DevCollection[deviceIndex].GetOutputLatch(deviceType, address);
    }

    public void SetOutputBit(IODeviceType deviceType, int deviceIndex, int address, int outputIndex, bool state, IOType ioType = IOType.Dc)
    {
        // Out-of-range indexes make the call do nothing, matching the -1 result of the read
        // methods.
        if (deviceIndex >= DevCollection.Count)
        {
            return;
        }
        DevCollection[deviceIndex].SetOutputBit(deviceType, address, outputIndex, state);
    }
    public void SetOutputLatch(IODeviceType deviceType, int deviceIndex, int address, int latch, IOType ioType = IOType.Dc)
    {
        if (deviceIndex >= DevCollection.Count)
        {
            return;
        }
        DevCollection[deviceIndex].SetOutputLatch(deviceType, address, latch);
    }

    public async Task EnableHardwareEventsAsync(bool enabled, HardwareDeviceEvent callback)
    {
        foreach (VenenoController control in DevCollection)
        {
            // The handler is removed first, so calling this repeatedly with enabled true never
            // attaches it twice, and removing a handler that is not attached has no effect.
            control.OnInputChangeEv -= callback;
            // Each controller's SetInputEvents runs on the thread pool and is awaited before the
            // loop moves on, so controllers are switched one at a time.
            await Task.Run(() =>
            {
                control.SetInputEvents(enabled);
            });

            // When disabling, the handler stays detached after the earlier removal.
            if (enabled)
            {
                control.OnInputChangeEv += callback;
            }
        }
    }
}
