/*
 * Builds and tears down generic serial devices from their descriptors. OpenDevice copies the name,
 * COM port, baud rate and delimiter into a new device and connects it only when the descriptor is
 * enabled. On success it raises OnDeviceConnected; on failure it raises OnDeviceOpenError and
 * logs. Either way it returns the device instance. KillDevice calls Kill and logs any exception
 * instead of rethrowing it.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Comm.Uart;
using Serilog;
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using System;

namespace GALMEZA.Hardware.Services;

public class GenericUartService
    : DeviceService<GenericUartDevice, GenericUartDescriptor>
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.GenericUart;

    public override event EventHandler? OnDeviceConnected;
    /// <summary>
    /// The empty add/remove accessors drop every subscriber, so this service never raises
    /// disconnect or close-error events.
    /// </summary>
    public override event EventHandler? OnDeviceDisconnected { add { } remove { } }

    public override event EventHandler? OnDeviceOpenError;
    public override event EventHandler? OnDeviceCloseError { add { } remove { } }

    public GenericUartService() { }

    protected override GenericUartDevice OpenDevice(GenericUartDescriptor devDesc)
    {
        GenericUartDevice newDev = new();

        try
        {
            // A missing name becomes an empty string, so the device name is never null.
            newDev.Name = devDesc.Name ?? string.Empty;

            var conn = devDesc.Connection;
            newDev.SetProperties(conn.COMPort, conn.Baudrate, devDesc.Delimiter);

            // A disabled descriptor still yields a configured device, but it is never connected
            // and no connected event fires.
            if (devDesc.Enabled)
            {
                newDev.Connect();
                OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(newDev));
                Log.Information("Generic Serial device [{LastIndex}] (Port: {Port}, Baudrate: {Baudrate} connected.",
                    LastIndex, newDev.COMPort, newDev.Baudrate);
            }

            return newDev;
        }
        catch (Exception e)
        {
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs(
                $"Generic Serial Device open error: {e.Message}", e));
            Log.Error(e, "Generic Serial Device open error: {Message}", e.Message);
            // On failure the partly configured device is returned instead of null, so the caller
            // still receives an entry for this descriptor.
            return newDev;
        }
    }

    protected override void KillDevice(GenericUartDevice device)
    {
        try
        {
            device.Kill();
        }
        catch (Exception e)
        {
            // The exception is only logged, so the caller's teardown goes on.
            Log.Error(e, "Could not close generic serial device in port {Port}", device.COMPort);
        }
    }
}
