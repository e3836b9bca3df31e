/*
 * Builds, connects and shuts down XOC state-machine controllers for the DeviceService base.
 * OpenDevice configures a controller from its descriptor, hooks its connect and disconnect
 * callbacks and connects only enabled devices. The callbacks pass each change on to the service
 * events and the log. KillDevice sends a signal, waits, then disconnects even if the send failed.
 */
using GALMEZA.CommonModels;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Devices.XOC;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Hardware.Services.Interfaces;
using Serilog;

namespace GALMEZA.Hardware.Services;

public class XocService : DeviceService<XocController, XocDescriptor>, IStateMachineService
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.XOC;

    public override event EventHandler? OnDeviceConnected;

    public override event EventHandler? OnDeviceDisconnected;

    public override event EventHandler? OnDeviceOpenError;

    public override event EventHandler? OnDeviceCloseError;

    public XocService()
    {
    }

    public IStateMachineDevice? GetStateMachineDevice()
    {
        // Hands out only the first opened controller, or null when none is open.
        return DevCollection.FirstOrDefault();
    }

    protected override XocController OpenDevice(XocDescriptor devDesc)
    {
        try
        {
            var xoc = new XocController
            {
                Name = devDesc.Name ?? string.Empty
            };
            var conn = devDesc.Connection;
            xoc.SetClientProperties(conn.IPAddress, conn.Port);
            var serverData = devDesc.PCServerData;
            // Server setup takes port before address, the reverse of SetClientProperties.
            xoc.SetServerProperties(serverData.Port, serverData.IPAddress);
            // Handlers are attached before Connect so a connection raised during it reaches the
            // service.
            xoc.OnXocConnectedEv += OnXocConnected;
            xoc.OnXocDisconnectedEv += OnXocDisconnected;
            if (devDesc.Enabled)
            {
                xoc.Connect(true);

                // OnDeviceConnected can fire here and again from OnXocConnected, with different
                // event args.
                OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(xoc));
                Log.Information("Xoc[{LastIndex}] (Dev:{IPAddress}:{Port}, PC:{IPAddress2}:{Port2}) connected.", LastIndex,
                    conn.IPAddress, conn.Port, serverData.IPAddress, serverData.Port);
            }
            return xoc;
        }
        catch (Exception ex)
        {
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("Xoc Open device error", ex, null));
            Log.Error(ex, "Xoc Open device error");
            // On failure a fresh unconfigured controller is returned instead of rethrowing, after
            // the error event and log.
            return new XocController();
        }
    }

    protected override void KillDevice(XocController xoc)
    {
        try
        {
            xoc.SMSignalSend(83u, 0);
            // Waits 200 ms after the signal before the disconnect in finally runs.
            Thread.Sleep(200);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Xoc KillDevices error:");
            OnDeviceCloseError?.Invoke(this, new DeviceConnectionEventArgs(xoc.IP, xoc.Port, null));
        }
        finally
        {
            xoc.Disconnect();
        }
    }

    void OnXocConnected(string ip, int port)
    {
        OnDeviceConnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port, null));
        Log.Information("Xoc {IP}:{Port} connected", ip, port);
    }

    void OnXocDisconnected(string ip, int port)
    {
        OnDeviceDisconnected?.Invoke(this, new DeviceConnectionEventArgs(ip, port, null));
        Log.Information("Xoc {IP}:{Port} has been disconnected", ip, port);
    }
}
