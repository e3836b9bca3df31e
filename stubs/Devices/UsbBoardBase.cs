// Stand-in for the shared part of the USB boards opened by address (Auriga, Helios, Mantis, Veneno modules):
// keeps the device's state in memory; no USB.
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Enums;

namespace GALMEZA.Hardware.Devices;

public abstract class UsbBoardBase : IDevice
{
    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public abstract HardwareDeviceType DeviceType { get; }

    public uint Address { get; set; }

    /// <summary>The kind of board reported when it is plugged in or pulled out.</summary>
    public UsbBoardType BoardType { get; set; }

    public event Action<int, UsbBoardType>? Inserted;
    public event Action<int, UsbBoardType>? Removed;

    public void Connect()
    {
        if (Address == 0)
            throw new InvalidOperationException($"Cannot open the {DeviceType}: no USB address.");

        IsConnected = true;
    }

    public void Disconnect() => IsConnected = false;

    /// <summary>
    /// World: the board is plugged in (true) or pulled out (false) of the USB bus.
    /// </summary>
    public void SetInserted(bool inserted)
    {
        if (inserted)
            Inserted?.Invoke((int)Address, BoardType);
        else
            Removed?.Invoke((int)Address, BoardType);
    }
}
