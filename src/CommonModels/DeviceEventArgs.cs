/*
 * Event argument types the device services raise: a device that was opened, an error with its
 * exception and optional data, and a connection change given either by address or by IP and port.
 */
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.CommonModels
{
    public class DeviceOpenedEventArgs : EventArgs
    {
        public IDevice Device { get; }

        public DeviceOpenedEventArgs(IDevice device)
        {
            Device = device;
        }
    }

    public class DeviceErrorEventArgs : EventArgs
    {
        public string Message { get; }
        public Exception Exception { get; }
        public object? Data { get; }

        public DeviceErrorEventArgs(string message, Exception exception, object? data = null)
        {
            Message = message;
            Exception = exception;
            Data = data;
        }
    }

    public class DeviceConnectionEventArgs : EventArgs
    {
        public int Address { get; }
        public string? IP { get; }
        public int Port { get; }
        public object? Data { get; }

        /// <summary>
        /// Leaves IP null and Port 0, while the other constructor leaves Address 0, so a handler
        /// can tell the two forms apart only by these defaults.
        /// </summary>
        public DeviceConnectionEventArgs(int address)
        {
            Address = address;
        }

        public DeviceConnectionEventArgs(string ip, int port, object? data = null)
        {
            IP = ip;
            Port = port;
            Data = data;
        }
    }
}
