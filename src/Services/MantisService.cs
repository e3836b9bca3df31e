/*
 * Opens and closes Mantis USB boards for the device service base class, one per descriptor.
 * OpenDevice builds the board, sets its address from the descriptor's connection, attaches insert
 * and remove handlers, and connects it only when the entry is enabled. An open failure raises
 * OnDeviceOpenError, is logged, and still returns the unconnected board. KillDevice disconnects
 * and swallows any failure after logging it.
 */
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Enums;
using Serilog;

namespace GALMEZA.Hardware.Services;

public class MantisService : DeviceService<Mantis, MantisDescriptor>
{
    public override event EventHandler? OnDeviceConnected;
    /// <summary>
    /// Empty accessors discard subscribers, so the disconnect and close-error events are never
    /// raised.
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

    public override HardwareDeviceType DeviceType => HardwareDeviceType.Mantis;

    protected override Mantis? OpenDevice(MantisDescriptor devDesc)
    {
        var device = new Mantis
        {
            Name = devDesc.Name,
        };

        try
        {
            var connection = devDesc.Connection;

            device.Address = connection.Address;
            device.Removed += MantisRemoved;
            device.Inserted += MantisInserted;

            // Disabled entries skip only the connect; the address and handlers are set regardless.
            if(devDesc.Enabled)
            {
                device.Connect();

                OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(device));

                Log.Information("Mantis[{LastIndex}] (Addr:{Address}) connected.", this.LastIndex, connection.Address.ToString("X4"));
            }
        }
        catch(Exception ex)
        {
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("Mantis Open device error: " + ex.Message, ex));
            Log.Error(ex, "Mantis Open device error: {Message}", ex.Message);
        }

        // Returned whether or not the open succeeded, so each descriptor yields a board object.
        return device;
    }

    protected override void KillDevice(Mantis device)
    {
        try
        {
            device.Disconnect();
        }
        catch(Exception ex)
        {
            Log.Error(ex, "Error closing mantis with address 0x{Address}", device.Address.ToString("X2"));
        }
    }

    /// <summary>
    /// Both handlers only log and ignore the board type.
    /// </summary>
    private void MantisInserted(int address, UsbBoardType boardType)
    {
        Log.Warning("Mantis addr {Address} inserted!", address.ToString("X4"));
    }

    private void MantisRemoved(int address, UsbBoardType boardType)
    {
        Log.Information("Mantis addr {Address} removed!", address.ToString("X4"));
    }
}
