/*
 * Creates and closes VenenoModules USB boards through the DeviceService base. OpenDevice copies
 * the name, address and board type onto a new device and hooks its insert and remove events to
 * handlers that only log. It connects the device and raises OnDeviceConnected only when the
 * descriptor is enabled; an exception is logged and raised as OnDeviceOpenError instead of being
 * thrown. KillDevice disconnects the board and logs any failure.
 */
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Enums;
using Serilog;

namespace GALMEZA.Hardware.Services;

public class VenenoModulesService : DeviceService<VenenoModules, VenenoModulesDescriptor>
{
    public override event EventHandler? OnDeviceConnected;
    /// <summary>
    /// Add and remove store nothing, so handlers for this event and for OnDeviceCloseError are
    /// never called by this class.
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

    public override HardwareDeviceType DeviceType => HardwareDeviceType.VenenoModules;

    protected override VenenoModules? OpenDevice(VenenoModulesDescriptor devDesc)
    {
        var device = new VenenoModules
        {
            Name = devDesc.Name,
        };

        try
        {
            var connection = devDesc.Connection;

            device.Address = connection.Address;
            device.BoardType = devDesc.BoardType;

            // These are hooked before the Enabled check, so disabled boards get the handlers too.
            device.Removed += VenenoModulesRemoved;
            device.Inserted += VenenoModulesInserted;

            if(devDesc.Enabled)
            {
                device.Connect();

                OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(device));

                Log.Information("Veneno modules[{LastIndex}] (Addr:{Address}, Board:{BoardType}) connected.", this.LastIndex, connection.Address.ToString("X4"), devDesc.BoardType);
            }
        }
        catch(Exception ex)
        {
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("Veneno modules Open device error: " + ex.Message, ex));
            Log.Error(ex, "Veneno modules Open device error: {Message}", ex.Message);
        }

        // This line is reached on failure as well, so the device is returned rather than null,
        // though it may be unconnected.
        return device;
    }

    protected override void KillDevice(VenenoModules device)
    {
        try
        {
            device.Disconnect();
        }
        catch(Exception ex)
        {
            Log.Error(ex, "Error closing veneno modules with address 0x{Address}", device.Address.ToString("X2"));
        }
    }

    private void VenenoModulesInserted(int address, UsbBoardType boardType)
    {
        // X4 prints the address as four uppercase hex digits; for example, 26 becomes 001A.
        Log.Warning("Veneno modules addr {Address} ({BoardType}) inserted!", address.ToString("X4"), boardType);
    }

    private void VenenoModulesRemoved(int address, UsbBoardType boardType)
    {
        Log.Information("Veneno modules addr {Address} ({BoardType}) removed!", address.ToString("X4"), boardType);
    }
}
