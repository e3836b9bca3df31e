/*
 * Opens an Aquarius device from its descriptor: it builds the device for the descriptor's Harrier
 * version, sets the port, gives every listed sub-unit an ack timeout and retry count, and connects
 * only when the descriptor is enabled. Any failure during setup or connect is raised through
 * OnDeviceOpenError and logged, but the device object is still returned, so the base service adds
 * it to its collection. Closing closes the port and clears the connected flag, and logs failures
 * instead of throwing them. Board counts are read per nest position and cached on that device.
 */
using GALMEZA.Hardware.Descriptors;
using GALMEZA.Hardware.Devices;
using Serilog;

namespace GALMEZA.Hardware.Services;

public class AquariusService : DeviceService<Aquarius, AquariusDescriptor>
{
    public override event EventHandler? OnDeviceConnected;
    /// <summary>
    /// The add and remove accessors are empty, so handlers attached here are dropped and never run.
    /// </summary>
    public override event EventHandler? OnDeviceDisconnected // Not used anymore. Keep it for compatibility reasons.
    {
        add { }
        remove { }
    }

    public override event EventHandler? OnDeviceOpenError;

    public override event EventHandler? OnDeviceCloseError // Not used anymore. Keep it for compatibility reasons.
    {
        add { }
        remove { }
    }

    /// <summary>
    /// This single timeout is applied to all seven sub-units in SetGeneralPortProperties.
    /// </summary>
    private const int ACK_TIMEOUT = 300;

    public override HardwareDeviceType DeviceType => HardwareDeviceType.Aquarius;

    protected override Aquarius? OpenDevice(AquariusDescriptor devDesc)
    {
        // Created outside the try so that a configured device object exists to return even when
        // connecting fails.
        var device = new Aquarius(devDesc.HarrierVersion);

        try
        {
            var aqConnection = devDesc.Connection;
            device.SetPortProperties(aqConnection.COMPort, aqConnection.Baudrate);

            // Timeouts and retries are set before Connect, so they already hold for the connection
            // attempt.
            SetGeneralPortProperties(device);

            // A disabled descriptor still yields a configured, unconnected device that the base
            // service adds.
            if(devDesc.Enabled)
            {
                device.Connect();

                OnDeviceConnected?.Invoke(this, new DeviceOpenedEventArgs(device));

                Log.Information("Aquarius[{LastIndex}] (Port: {Port}, Baudrate: {Baudrate}) connected.", this.LastIndex, device.COMport, device.Baudrate);
            }
        }
        catch(Exception ex)
        {
            OnDeviceOpenError?.Invoke(this, new DeviceErrorEventArgs("Aquarius Open device error: " + ex.Message, ex));
            Log.Error(ex, "Aquarius Open device error: {Message}", ex.Message);
        }

        // Reached after a caught failure too, so the caller never gets null from this method.
        return device;
    }

    protected override void KillDevice(Aquarius aq)
    {
        try
        {
            aq.ClosePort();
            // Skipped when ClosePort throws, so the connected flag keeps its old value in that
            // case.
            aq.IsConnected = false;
        }
        catch(Exception e)
        {
            Log.Error(e, "Could not close aquarius in port {Port}.", aq.COMport);
        }
    }

    public override int GetNumDevices(int nest)
    {
        // The nest value is used directly as a position in the collection, not matched against
        // NestIndexes as GetDeviceByNest does.
        int n = this.DevCollection[nest].GetBoardsCount();
        this.DevCollection[nest].NumDevices = (uint)n;
        return n;
    }

    private void SetGeneralPortProperties(Aquarius aquarius)
    {
        aquarius.HarrierSE.ACKTimeout = ACK_TIMEOUT;
        aquarius.Falcon.ACKTimeout = ACK_TIMEOUT;
        aquarius.SparrowHawk.ACKTimeout = ACK_TIMEOUT;
        aquarius.Owl.ACKTimeout = ACK_TIMEOUT;
        aquarius.SnowOwl.ACKTimeout = ACK_TIMEOUT;
        aquarius.Blackhawk.ACKTimeout = ACK_TIMEOUT;
        aquarius.Milvus.ACKTimeout = ACK_TIMEOUT;

        // HarrierSE and Falcon get 4 retries; the other five sub-units get 2.
        aquarius.HarrierSE.MaxRetries = 4;   //default, new recommendation 05/2023
        aquarius.Falcon.MaxRetries = 4;   //default, new recommendation 05/2023
        aquarius.SparrowHawk.MaxRetries = 2;   //default 
        aquarius.Owl.MaxRetries = 2;   //default 
        aquarius.SnowOwl.MaxRetries = 2;   //default 
        aquarius.Blackhawk.MaxRetries = 2;   //default 
        aquarius.Milvus.MaxRetries = 2;   //default 
    }
}
