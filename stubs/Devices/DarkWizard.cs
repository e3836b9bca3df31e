// Stand-in for the Dark Wizard board (USB, by address): keeps the device's state in memory; no USB.
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Enums;

namespace GALMEZA.Hardware.Devices;

public class DarkWizard : IDevice
{
    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; private set; }
    public HardwareDeviceType DeviceType => HardwareDeviceType.DarkWizard;

    public int Address { get; set; }

    public event Action<int, UsbBoardType>? Inserted;
    public event Action<int, UsbBoardType>? Removed;

    public void Connect()
    {
        if (Address == 0)
            throw new InvalidOperationException("Cannot open the Dark Wizard: no USB address.");

        IsConnected = true;
    }

    public void Disconnect() => IsConnected = false;

    /// <summary>
    /// World: the board is plugged in (true) or pulled out (false) of the USB bus.
    /// </summary>
    public void SetInserted(bool inserted)
    {
        if (inserted)
            Inserted?.Invoke(Address, UsbBoardType.DarkWizard);
        else
            Removed?.Invoke(Address, UsbBoardType.DarkWizard);
    }
}
