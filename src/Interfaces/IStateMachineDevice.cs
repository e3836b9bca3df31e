using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Hardware.Interfaces
{
    /// <summary>
    /// A device that runs a state machine and takes its signals.
    /// </summary>
    public interface IStateMachineDevice : IDevice
    {
        void SMSignalSend(uint signal, int data);
    }
}
