// Stand-in for a barcode scanner (RS232): keeps the device's state in memory; no serial port. ShowCode is the
// world holding a barcode in front of it; a read returns that code, or an empty string by the timeout.
namespace GALMEZA.Hardware.Devices;

public class Scanner : SerialDeviceBase
{
    private readonly object _readLock = new();
    private TaskCompletionSource<string>? _pendingRead;
    private string? _shownCode;

    public override HardwareDeviceType DeviceType => HardwareDeviceType.Scanner;

    public ScannerLocation Location { get; set; }

    public void Disconnect()
    {
        TurnOff();
        Kill();
    }

    /// <summary>
    /// Sends the command and waits up to timeout milliseconds for a code: the one shown already,
    /// or the next one shown. Returns an empty string when none is shown in time.
    /// </summary>
    public async Task<string> ReadAsync(string command, int timeout, CancellationToken cancellationToken)
    {
        TaskCompletionSource<string> read;
        lock (_readLock)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException($"Scanner port '{ComPort}' is not open.");
            }

            if (_shownCode is not null)
            {
                var code = _shownCode;
                _shownCode = null;
                return code;
            }

            read = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pendingRead = read;
        }

        try
        {
            return await read.Task.WaitAsync(TimeSpan.FromMilliseconds(timeout), cancellationToken);
        }
        catch (TimeoutException)
        {
            return string.Empty;
        }
        finally
        {
            lock (_readLock)
            {
                if (_pendingRead == read)
                {
                    _pendingRead = null;
                }
            }
        }
    }

    /// <summary>
    /// Ends a read in progress with no code.
    /// </summary>
    public void TurnOff()
    {
        lock (_readLock)
        {
            _pendingRead?.TrySetResult(string.Empty);
            _pendingRead = null;
        }
    }

    /// <summary>
    /// World: a barcode is held in front of the scanner. A read in progress returns it; otherwise
    /// the next read does.
    /// </summary>
    public void ShowCode(string code)
    {
        lock (_readLock)
        {
            if (_pendingRead is not null)
            {
                _pendingRead.TrySetResult(code);
                _pendingRead = null;
            }
            else
            {
                _shownCode = code;
            }
        }
    }
}
