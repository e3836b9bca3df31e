// Stand-in for the Aquarius board chain (RS232): keeps the device's state in memory; no serial port.
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Devices;

public class Aquarius : IDevice
{
    private int _boardsCount;

    public string Name { get; set; } = string.Empty;
    public List<int> NestIndexes { get; set; } = [];
    public bool IsConnected { get; set; }
    public HardwareDeviceType DeviceType => HardwareDeviceType.Aquarius;

    public int HarrierVersion { get; }
    public string COMport { get; private set; } = string.Empty;
    public int Baudrate { get; private set; }
    public uint NumDevices { get; set; }

    public AquariusBoard HarrierSE { get; } = new();
    public AquariusBoard Falcon { get; } = new();
    public AquariusBoard SparrowHawk { get; } = new();
    public AquariusBoard Owl { get; } = new();
    public AquariusBoard SnowOwl { get; } = new();
    public AquariusBoard Blackhawk { get; } = new();
    public AquariusBoard Milvus { get; } = new();

    public Aquarius(int harrierVersion)
    {
        HarrierVersion = harrierVersion;
    }

    public void SetPortProperties(string comPort, int baudrate)
    {
        COMport = comPort;
        Baudrate = baudrate;
    }

    public void Connect()
    {
        if (string.IsNullOrWhiteSpace(COMport))
            throw new InvalidOperationException("Cannot open the Aquarius: no COM port.");

        IsConnected = true;
    }

    public void ClosePort() => IsConnected = false;

    public int GetBoardsCount() => _boardsCount;

    /// <summary>
    /// World: count more boards are attached to the chain.
    /// </summary>
    public void AttachBoards(int count) => _boardsCount += count;

    /// <summary>
    /// The link settings of one kind of sub-board.
    /// </summary>
    public class AquariusBoard
    {
        public int ACKTimeout { get; set; }
        public int MaxRetries { get; set; }
    }
}
