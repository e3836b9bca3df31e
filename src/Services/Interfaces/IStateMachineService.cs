/*
 * Gives access to the state machine device that a service works with.
 */
using GALMEZA.Hardware.Interfaces;

namespace GALMEZA.Hardware.Services.Interfaces
{
    public interface IStateMachineService
    {
        IStateMachineDevice GetStateMachineDevice();
    }
}
