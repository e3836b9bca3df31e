/*
 * Opens and closes Helios USB boards for the device service base class, one board per descriptor.
 * OpenDevice builds the board, sets its address, hooks the insert and remove notifications, and
 * connects only enabled entries. A failure is reported through OnDeviceOpenError and the log, and
 * the board is still returned. KillDevice disconnects and only logs a failure.
 */
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Enums;
using Serilog;

namespace GALMEZA.Hardware.Services;

public class HeliosService : DeviceService<Helios, HeliosDescriptor>
{
    public override event EventHandler? OnDeviceConnected;
    /// <summary>
    /// The disconnect and close-error events have empty accessors, so subscriptions are dropped and
    /// these events never fire.
    /// </summary>
    public override event EventHandler? OnDeviceDisconnected
    {
        add { }
        remove { }
    }
    public override event EventHandler? OnDeviceCloseError
    {
        add { }
        remove { }
    }
    public override event EventHandler? OnDeviceOpenError;

    public override HardwareDeviceType DeviceType => HardwareDeviceType.Helios;

    protected override Helios? OpenDevice(HeliosDescriptor devDesc)
    {
        var device = new Helios
        {
            Name = devDesc.Name,
        };

        try
        {
            var connection = devDesc.Connection;

            device.Address = connection.Address;
            device.Removed += HeliosRemoved;
            device.Inserted += HeliosInserted;

            // A disabled entry still gets its address and handlers, but stays unconnected.
            if(devDesc.Enabled)
            {
                device.Connect();

                OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(device));

                Log.Information("Helios[{LastIndex}] (Addr:{Address}) connected.", this.LastIndex, connection.Address.ToString("X4"));
            }
        }
        catch(Exception ex)
        {
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("Helios Open device error: " + ex.Message, ex));
            Log.Error(ex, "Helios Open device error: {Message}", ex.Message);
        }

        // Returned even after a failed open, so the caller gets a board object for every
        // descriptor.
        return device;
    }

    protected override void KillDevice(Helios device)
    {
        try
        {
            device.Disconnect();
        }
        catch(Exception ex)
        {
            Log.Error(ex, "Error closing helios with address 0x{Address}", device.Address.ToString("X2"));
        }
    }

    /// <summary>
    /// Insertion and removal are only logged; the board type argument is not used.
    /// </summary>
    private void HeliosInserted(int address, UsbBoardType boardType)
    {
        Log.Warning("Helios addr {Address} inserted!", address.ToString("X4"));
    }

    private void HeliosRemoved(int address, UsbBoardType boardType)
    {
        Log.Information("Helios addr {Address} removed!", address.ToString("X4"));
    }
}
