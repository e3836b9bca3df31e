// Stand-in for the Auriga rev. 3 relay board (USB, by address): keeps the device's state in memory; no USB.
using GALMEZA.Hardware.Enums;

namespace GALMEZA.Hardware.Devices;

public class AurigaRev3 : UsbBoardBase
{
    public override HardwareDeviceType DeviceType => HardwareDeviceType.Auriga;

    /// <summary>True once OpenAllRelays was called.</summary>
    public bool AllRelaysOpen { get; private set; }

    public AurigaRev3() => BoardType = UsbBoardType.Auriga;

    public void OpenAllRelays() => AllRelaysOpen = true;
}
