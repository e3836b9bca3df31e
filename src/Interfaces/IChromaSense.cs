using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Hardware.Models;

namespace GALMEZA.Hardware.Interfaces
{
    /// <summary>
    /// A USB colour-sensing device: a row of sensors, read per pattern, each with its calibration.
    /// </summary>
    public interface IChromaSense : IDevice
    {
        string SerialNumber { get; }
        int Address { get; }
        ConnectionMode ConnectionMode { get; }
        int NumberOfPatterns { get; }
        int SensorCount { get; }
        uint Offset { get; set; }

        void Connect(int address);
        void Connect(string serialNumber);
        void Disconnect();

        List<ChromaValues> ReadSensors();
        ChromaValues ReadCalibration(uint sensorIdx);
        void WriteCalibration(uint sensorIdx, ChromaValues calibration);
    }
}
