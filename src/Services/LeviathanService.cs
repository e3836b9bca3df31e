/*
 * Opens and closes Leviathan controllers over TCP for the device service base class. OpenDevice
 * gives each controller the device endpoint as its client target and the PC endpoint as its
 * server, subscribes to its connect and disconnect callbacks, and connects only enabled entries.
 * Those callbacks are passed on as OnDeviceConnected and OnDeviceDisconnected with the IP and
 * port. Open errors go to OnDeviceOpenError and the log, and the controller is returned either
 * way.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Connection;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using Serilog;

namespace GALMEZA.Hardware.Services;

/// <summary>
/// Provide communication with Leviathan devices.
/// </summary>
public class LeviathanService : DeviceService<LeviathanController, LeviathanDescriptor>
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.Leviathan;

    #region Events
    public override event EventHandler? OnDeviceOpenError;
    /// <summary>
    /// The close-error event has empty accessors, so its subscribers are never called.
    /// </summary>
    public override event EventHandler? OnDeviceCloseError { add { } remove { } }
    public override event EventHandler? OnDeviceConnected;
    public override event EventHandler? OnDeviceDisconnected;
    #endregion

    /// <summary>
    /// Open the device
    /// </summary>
    /// <param name="devDesc">Device descriptor</param>
    /// <returns>Leviathan device</returns>
    protected override LeviathanController OpenDevice(LeviathanDescriptor devDesc)
    {
        LeviathanController leviathan = new()
        {
            Name = devDesc.Name ?? string.Empty
        };
        try
        {
            TcpConnectionDescriptor Conn = devDesc.Connection;

            leviathan.SetClientProperties(Conn.IPAddress, Conn.Port);
            TcpConnectionDescriptor PCServerData = devDesc.PCServerData;
            // SetServerProperties takes the port before the IP, the reverse of
            // SetClientProperties.
            leviathan.SetServerProperties(PCServerData.Port, PCServerData.IPAddress);

            // Because the handlers are attached before Connect, a connection reported during the
            // Connect call already reaches them.
            leviathan.OnLeviathanConnected += OnLeviathanConnected;
            leviathan.OnLeviathanDisconnected += OnLeviathanDisconnected;

            if (devDesc.Enabled)
            {
                leviathan.Connect();

                Log.Information("Leviathan[{LastIndex}] (Dev:{IPAddress}:{Port}, PC:{IPAddress2}:{Port2}) connected.", [
                    LastIndex, Conn.IPAddress, Conn.Port, PCServerData.IPAddress, PCServerData.Port]);
            }
        }
        catch (Exception ex)
        {
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("Leviathan Open device error", ex));

            Log.Error(ex, "Leviathan Open device error");
        }

        return leviathan;
    }

    protected override void KillDevice(LeviathanController leviathan)
    {
        try
        {
            // A failed disconnect is only logged, so the caller carries on.
            leviathan.Disconnect();
            Log.Verbose("Leviathan disconnect done");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Leviathan KillDevices error:");
        }
    }

    void OnLeviathanConnected(string ip, int port)
    {
        OnDeviceConnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port));
        Log.Information("Leviathan {IP}:{Port} has connected", ip, port);
    }
    void OnLeviathanDisconnected(string ip, int port)
    {
        OnDeviceDisconnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port));
        Log.Information("Leviathan {IP}:{Port} has disconnected", ip, port);
    }
}
