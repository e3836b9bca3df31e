/*
 * Opens Auriga Rev3 boards by address. It names the device from its descriptor, sets the address,
 * attaches insert and remove handlers that only log, and connects when the descriptor is enabled.
 * Open failures are raised through OnDeviceOpenError and logged, and the device is returned
 * anyway. Killing a board opens all its relays before disconnecting and logs any error. The class
 * is marked Windows-only.
 */
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using GALMEZA.Hardware.Enums;
using Serilog;
using System.Runtime.Versioning;

namespace GALMEZA.Hardware.Services;

[SupportedOSPlatform("Windows")]
public class AurigaService : DeviceService<AurigaRev3, AurigaDescriptor>
{
    public override event EventHandler? OnDeviceConnected;
    /// <summary>
    /// Empty accessors discard every subscription, so handlers on this event never run.
    /// </summary>
    public override event EventHandler? OnDeviceDisconnected // Not used anymore. Keep it for compatibility reasons.
    {
        add { }
        remove { }
    }
    public override event EventHandler? OnDeviceCloseError // Not used anymore. Keep it for compatibility reasons.
    {
        add { }
        remove { }
    }
    public override event EventHandler? OnDeviceOpenError;

    public override HardwareDeviceType DeviceType => HardwareDeviceType.Auriga;

    protected override AurigaRev3? OpenDevice(AurigaDescriptor devDesc)
    {
        var device = new AurigaRev3
        {
            Name = devDesc.Name,
        };

        try
        {
            var connection = devDesc.Connection;

            device.Address = connection.Address;

            // Handlers are attached whether or not the descriptor is enabled, so a disabled board
            // still logs insert and remove events.
            device.Removed += AurigaRemoved;
            device.Inserted += AurigaInserted;

            if(devDesc.Enabled)
            {
                device.Connect();

                OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(device));

                // The address is logged as four hex digits, e.g. 26 is written "001A".
                Log.Information("Auriga[{LastIndex}] (Addr:{Address}) connected.", this.LastIndex, connection.Address.ToString("X4"));
            }
        }
        catch(Exception ex)
        {
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("Auriga Open device error: " + ex.Message, ex));
            Log.Error(ex, "Auriga Open device error: {Message}", ex.Message);
        }

        return device;
    }

    protected override void KillDevice(AurigaRev3 auriga)
    {
        try
        {
            // Relays are opened while the board is still connected; if OpenAllRelays throws,
            // Disconnect is skipped and only the error is logged.
            auriga.OpenAllRelays();
            auriga.Disconnect();
        }
        catch(Exception ex)
        {
            Log.Error(ex, "Error closing auriga with address 0x{Address}", auriga.Address.ToString("X2"));
        }
    }

    private void AurigaInserted(int address, UsbBoardType boardType)
    {
        // Insertion is logged as a warning, while removal below is logged only as information.
        Log.Warning("Auriga addr {Address} inserted!", address.ToString("X4"));
    }

    private void AurigaRemoved(int address, UsbBoardType boardType)
    {
        Log.Information("Auriga addr {Address} removed!", address.ToString("X4"));
    }
}
